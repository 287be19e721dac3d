/*
 * Creates a single instance of T with new T() on the first access to i or instance. A flag blocks
 * re-entry while the constructor runs, so a constructor that reads i gets default instead of
 * recursing. If the constructor throws, the exception is swallowed, i returns default and the next
 * access tries again.
 */
using System;
using System.Reflection;

// Классический одиночка
public class IgSingletonClassic<T> : ISingletonClassic where T : new()
{
	static T _instance;
	
	static bool processInstantiation = false;
	
	public IgSingletonClassic()
	{
	}
	
	public static T i
	{
		get { Instantiate(); return _instance; }
	}
	
	public static T instance
	{
		get { return i; }
	}
	
	public static bool isInstantiated
	{
		get { return !ReferenceEquals(_instance, null)
					&& _instance is ISingletonClassic; }
	}
	
	public static void Instantiate()
	{
		if(!ReferenceEquals(_instance, null)) return;

		// Защита от рекурсии при инициализации синглтона
		if(processInstantiation) return;
		processInstantiation = true;

		try
		{
			_instance = new T();
		}
		catch(TargetInvocationException) {}
		catch(Exception) {}
	
		processInstantiation = false;
	}
}
