using DD.SysDev.Architecture;
using DD.SysDev.System;

using ArchitectureLayer.Architecture.Attributes;
using ParametersManager.Valorizations.Attributes;


namespace ATV32SystemServices.ControlParametersServices
{
    /// <summary>
    /// Service to get the control parameters XML stream
    /// </summary>
    [DefaultServiceAttribute(true)]
    internal class GetControlParameters : InputService
    {
        /// <summary>
        /// Service ID
        /// </summary>
        private const string ServiceId = "GetControlParameters";
        /// <summary>
        /// DD ref
        /// </summary>
        private SystemDeviceBrick systemDevice;
        /// <summary>
        /// Sub service doing the actual processing when registered
        /// </summary>
        private const string GET_INSTANCE_SUB_SERVICE = "GetCurrentControlParameters";

        /// <summary>
        /// Constructor for GetControlParameters
        /// </summary>
        /// <param name="serviceOwner"> instance of the DeviceBrick</param>        
        public GetControlParameters(DeviceBrick serviceOwner)
            : base(ServiceId, serviceOwner)
        {
            // Null when the owner is not a SystemDeviceBrick. The template is then formatted with
            // an empty tag.
            systemDevice = serviceOwner as SystemDeviceBrick;
        }
        /// <summary>
        /// Decodes the input data from string to client object
        /// </summary>
        /// <param name="parameters">the parameters from the client</param>
        /// <returns>the encoded object</returns>        
        protected override object[] DecodeParameters(object[] parameters)
        {
            return parameters;
        }

        /// <summary>
        /// method to get the control parameters
        /// </summary>
        /// <param name="parameters">service parameters</param>
        /// <returns> the control parameters XML stream</returns>
        protected override object[] ExecuteService(object[] parameters)
        {
            //To get the reference to the services manager
            ArchitectureLayer.Services.IServicesManager servicesMgr = kernel.ServicesManager;
            // All three {0} placeholders (DeviceName, AddressMode, EtherNetMode) receive the same
            // DTM tag.
            string controlParametersXmlTemplate =
        "<?xml version='1.0' encoding='UTF-8'?>" +
        "<CetControlParameters xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'  xsi:noNamespaceSchemaLocation='CetControlParameter.xsd'>" +
        "<ParameterGroup  id='EthernetParameters' lockedForChanges='true'> <Parameter id='IPAddress' lockedForChanges='true' value=''/>" +
        "<Parameter id='GatewayAddress' lockedForChanges='true' value=''/><Parameter id='Subnet' lockedForChanges='true' value=''/>" +
        "<Parameter id='DHCPEnabled' lockedForChanges='true' value='true'/><Parameter id='DeviceName' lockedForChanges='true' value='{0}'/>" +
        "<Parameter id='AddressMode' lockedForChanges='true' value='{0}'/>" +
        "<Parameter id='EtherNetMode' lockedForChanges='true' value='{0}'/></ParameterGroup></CetControlParameters>";
            object[] result;

            try
            {
                string tagValuePath = "MDL#Environment|CFG#ProjectInformation|ATB#DtmTag";
                if (systemDevice != null)
                {


                    IAttribute dtmTag = systemDevice.extraDataParametersManager.GetAttribute(tagValuePath);
                    // When the tag attribute is missing the template is not formatted, and the
                    // fallback result keeps the literal "{0}" placeholders.
                    if (dtmTag != null)
                    {
                        // Longer tags are cut to 16 characters: "ABCDEFGHIJKLMNOPQR" becomes
                        // "ABCDEFGHIJKLMNOP".
                        int numberOfCharactersToDisplay = 16;
                        string dtmTagString = dtmTag.AsString();
                        if (!string.IsNullOrEmpty(dtmTagString) && dtmTagString.Length > numberOfCharactersToDisplay)
                        {
                            dtmTagString = dtmTagString.Remove(numberOfCharactersToDisplay);
                        }
                        controlParametersXmlTemplate = string.Format(controlParametersXmlTemplate, System.Security.SecurityElement.Escape(dtmTagString));
                    }
                }
                else
                { controlParametersXmlTemplate = string.Format(controlParametersXmlTemplate, ""); }

                //Check if the sub service is registered
                if (servicesMgr.SynchronousServiceRegistered(GET_INSTANCE_SUB_SERVICE))
                {
                    //Call the sub service which does the actual processing
                    result = servicesMgr.ExecuteInternalService(GET_INSTANCE_SUB_SERVICE, parameters);
                }
                else
                {
                    string controlParametersPath = "MDL#Environment|CFG#States|CFG#ApplicativeStates|ATB#ControlParameters";
                    // Starts with '#' because it is appended directly to DomainId.
                    string extraDataModelPath = "#SystemDeviceModule#SystemDeviceModule.CD.ExtraData.ParameterModel";

                    if (this.kernel != null && this.kernel.DomainId != null)
                    {
                        var extraDataParametersManager = this.kernel.ElementsProvider.GetElement(this.kernel.DomainId + extraDataModelPath) as ParametersManager.Architecture.ParametersManagerBrick;

                        //Get attribute from parameters manager brick
                        if (extraDataParametersManager != null)
                        {
                            var attributeFromModel = extraDataParametersManager.GetElement(controlParametersPath) as IAttribute;
                            if (attributeFromModel != null)
                            {
                                string attributeValue = attributeFromModel.AsString();
                                if (!string.IsNullOrEmpty(attributeValue))
                                {
                                    // A non-empty stored ControlParameters value takes the place
                                    // of the built template.
                                    controlParametersXmlTemplate = attributeValue;
                                }
                            }
                        }
                    }
                    result = new object[] { controlParametersXmlTemplate };
                }
            }
            catch (System.Exception ex)
            {
                //Notify the exception
                this.kernel.ServicesManager.NotifyError(ArchitectureLayer.Services.ErrorLevel.WARNING,
                    "Error occured while getting control parameters data.\r\nMessage:" + ex.Message);

                // Any exception is reported as a warning and gives one empty string, so callers
                // still get a one-element array.
                result = new object[] { "" };
            }
            return result;
        }

        /// <summary>
        /// Encodes the result of a client call into a string-based result
        /// </summary>
        /// <param name="parameters">the parameters containing the object result to encode</param>
        /// <returns>the encoded result</returns>        
        protected override object[] EncodeResult(object[] parameters)
        {
            return parameters;
        }
    }
}
