namespace Privolix.SharePoint.Taxomatic.Service {
    using System;
    using System.ServiceModel.Activation;
    using System.ServiceModel;

    /// <summary>
    /// Ignores the base addresses supplied by the host and passes an empty array, so the service
    /// host is built without them.
    /// </summary>
    public class MultipleHostsFactory : ServiceHostFactory
    {
        protected override ServiceHost CreateServiceHost(Type serviceType, Uri[] baseAddresses)
        {
            return base.CreateServiceHost(serviceType, new Uri[] { });
        }

        /// <summary>
        /// Mono's ServiceHostFactory does not implement this overload: the service type is
        /// resolved here and handed to the override above.
        /// </summary>
        public override ServiceHostBase CreateServiceHost(string constructorString, Uri[] baseAddresses)
        {
            return this.CreateServiceHost(Type.GetType(constructorString, true), baseAddresses);
        }
    }
}
