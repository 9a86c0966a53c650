/*
 * Supplies the ATV32 brand logo and drive picture as relative paths for the inherited topology
 * print. The rest of the printed table is left to GetTopologyTableToPrint.
 */
using DD.SysDev.System;
using DD.SysDev.Communication;
using DD.SysDev.Architecture;
using ParametersManager.Valorizations;
using ParametersManager.Valorizations.Parameters;
using ParametersManager.Valorizations.Attributes;
using ParametersManager.Valorizations.Model;
using ParametersManager.Valorizations.Configurations;

namespace ATV32SystemServices.DataToPrint
{
    public class PrintTopology : GetTopologyTableToPrint
    {
        /// <summary>
        /// Immutable pair of a descriptor and a unit. Both setters are private, so the values are
        /// fixed at construction.
        /// </summary>
        internal class ValueSetting
        {
            public const string UnitSeparator = " ";

            public string Descriptor { get; private set; }
            public string Unit { get; private set; }

            public ValueSetting(string descriptor, string unit)
            {
                this.Descriptor = descriptor;
                this.Unit = unit;
            }
        }

        /// <summary>
        /// The paths are relative, use backslash separators, and are handed out unchanged by the
        /// overridden properties below.
        /// </summary>
        private const string _DRIVE_IMAGE_PATH = "ATV32\\ATV32Notebook.png";
        private const string _BRAND_IMAGE_PATH = "ATV32\\BrandLogoForPrinting.gif";

        private const string _PANEL_TOPOLOGY_INFORMATION = "DeviceView.TabsPanel.TopologyPanel.TopologyInformationPanel";

        private const string _COLOR_LIGHTGRAY = "#C0C0C0";
        private const string _COLOR_LIGHTLIGHTGRAY = "#F0F0F0";

        public PrintTopology(IDeviceBrick serviceOwner)
            : base(serviceOwner)
        {
        }

        protected override string BrandImagePath
        {
            get
            {
                return _BRAND_IMAGE_PATH;
            }
        }

        protected override string DriveImagePath
        {
            get
            {
                return _DRIVE_IMAGE_PATH;
            }
        }

    }
}
