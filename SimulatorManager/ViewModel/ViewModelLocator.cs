/*
 * Registers six view models in the MVVM Light SimpleIoc.Default container and exposes each through
 * a property that resolves it from ServiceLocator.Current. Resolving a type without a key returns
 * the same cached instance each time, so every binding shares one view model per type. The
 * constructor must run before any property or the static Cleanup is used, because both rely on the
 * locator provider and on the registrations it sets up.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;

namespace SimulatorManager.ViewModel
{
    
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            // Points ServiceLocator.Current at SimpleIoc.Default; until this line runs,
            // ServiceLocator.Current has no provider and cannot resolve anything.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // Registration does not build instances. Each view model is created on its first
            // GetInstance call, with its constructor dependencies resolved from the same
            // container.
            SimpleIoc.Default.Register<MainViewModel>();
            SimpleIoc.Default.Register<TemplateViewModel>();
            SimpleIoc.Default.Register<OutputComPortViewModel>();
            SimpleIoc.Default.Register<OutputDataHubViewModel>();
            SimpleIoc.Default.Register<OutputTCPSocketViewModel>();
            SimpleIoc.Default.Register<OutputUDPSocketViewModel>();

        }

        /// <summary>
        /// Each getter resolves through the container on every read, but it receives the same
        /// cached instance after the first call.
        /// </summary>
        public MainViewModel Main
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        public TemplateViewModel Template
        {
            get 
            {
                return ServiceLocator.Current.GetInstance<TemplateViewModel>();
            }
        }

        public OutputComPortViewModel OutputComPortVM
        {
            get 
            {
                return ServiceLocator.Current.GetInstance<OutputComPortViewModel>();
            }
        }

        public OutputDataHubViewModel OutputDataHubVM
        {
            get 
            {
                return ServiceLocator.Current.GetInstance<OutputDataHubViewModel>();
            }
        }

        public OutputTCPSocketViewModel OutputTCPSocketVM
        {
            get 
            {
                return ServiceLocator.Current.GetInstance<OutputTCPSocketViewModel>();
            }
        }

        public OutputUDPSocketViewModel OutputUDPSocketVM
        {
            get 
            {
                return ServiceLocator.Current.GetInstance<OutputUDPSocketViewModel>();
            }
        }

        /// <summary>
        /// Resolving a view model that was never requested builds it here just to clean it up. This
        /// method needs the constructor to have run first.
        /// </summary>
        public static void Cleanup()
        {
            ServiceLocator.Current.GetInstance<MainViewModel>().Cleanup();
            ServiceLocator.Current.GetInstance<TemplateViewModel>().Cleanup();
            ServiceLocator.Current.GetInstance<OutputComPortViewModel>().Cleanup();
            ServiceLocator.Current.GetInstance<OutputDataHubViewModel>().Cleanup();
            ServiceLocator.Current.GetInstance<OutputTCPSocketViewModel>().Cleanup();
            ServiceLocator.Current.GetInstance<OutputUDPSocketViewModel>().Cleanup();
        }
    }
}
