/*
 * Declares a service that receives the service locator through one Init call.
 */
namespace LORROTEC.FendeTia.Ai.Services
{
    public interface IInitializableService
    {
        void Init(IServiceLocator locator);
    }
}
