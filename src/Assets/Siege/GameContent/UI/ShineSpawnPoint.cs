using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	public class ShineSpawnPoint : Node
	{
    public ShineSpawner Spawner;
    public ShineSpawner.SpawnPoint SpawnPoint;
    public string ShineSpawnerName;

    protected override void OnStart()
    {
      base.OnStart();
      if (CurrentScene != null)
      {
        if (Spawner == null && !string.IsNullOrEmpty(ShineSpawnerName))
        {
          Spawner = CurrentScene.GetChildWidget<ShineSpawner>(ShineSpawnerName);
        }
        
        Register();
      }
    }
    /// <summary>
    /// Register our spawn point and transform with the spawner
    /// </summary>
    public void Register()
    {
      if (Spawner)
      {
        SpawnPoint.Location = transform;
        Spawner.RegisterSpawnPoint(SpawnPoint);
      }
      else
      {
        Debug.LogWarning(string.Format(":SHINE: Failed to register SpawnPoint {0} [{1}] does not have a spawner set!", name, this.GetGameObjectPath()));
      }
    }

    /// <summary>
    /// Unregisters us from the spawner, in case we don't have a shine to show
    /// </summary>
    public void Unregister()
    {
      if (Spawner)
      {
        Spawner.UnregisterSpawnPoint(SpawnPoint);
      }
      else
      {
        Debug.LogWarning(string.Format(":SHINE: Failed to unregister SpawnPoint {0} does not have a spawner set!", name));
      }
    }
	}
}
