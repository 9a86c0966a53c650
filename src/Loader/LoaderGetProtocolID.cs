/*
 * Answers the LoaderGetProtocolID service with a constant protocol identifier and ignores its
 * arguments.
 */
using ArchitectureLayer.Architecture.Attributes;
using ArchitectureLayer.Services;

namespace ATV32SystemServices.Loader
{
    /// <summary>
    /// Service de SynchronousService du produit
    /// </summary>
    public class LoaderGetProtocolID : SynchronousService
	{
        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="serviceOwner">service owner</param>
        public LoaderGetProtocolID(ArchitectureLayer.Architecture.IArchitectureElement serviceOwner)
			: base("LoaderGetProtocolID", serviceOwner)
		{
		}

		/// <summary>
		/// Service execution
		/// </summary>
		/// <param name="arguments">Service arguments</param>
		/// <returns>Service result</returns>
		protected override object[] DoExecute(params object[] arguments)
		{
			// The single-element reply is always the text IOC.
			return new object[] { "IOC" };
		}
	}
}
