namespace LORROTEC.FendeTia.Ai
{
	/// <summary>
	/// Marks a service that is saved with the level (ServiceLocator keeps it among the stored services);
	/// on load the serializer takes its instance from the service locator (ServiceLocator.DeserializeCreator).
	/// </summary>
	public interface IServiceCreator
	{
	}
}
