namespace TaldaRio
{
	// Markers read by PersistentSingleton<T1, T2> from its flag type.
	public interface IShowInHierarchy
	{
	}

	public interface IHideInHierarchy
	{
	}

	public interface ICanNotSpawn
	{
	}

	public interface IReuseGameObject
	{
	}
}
