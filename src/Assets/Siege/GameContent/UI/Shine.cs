using TaldaRio.Extensions;
using UnityEngine;

namespace TaldaRio
{
	public class Shine : Node
	{
    public ShineState State = ShineState.Asleep;
    public enum ShineState
    {
      Asleep,
      Awake
    }

    /// <summary>
    /// The spawner we belong to
    /// </summary>
    public ShineSpawner Spawner
    {
      get;
      private set;
    }

    /// <summary>
    /// The spawn point that we currently are at
    /// </summary>
    public ShineSpawner.SpawnPoint SpawnPoint
    {
      get;
      private set;
    }

    /// <summary>
    /// Assign this shine to a given spawner and spawn point and show using the settings asociated to the provided spawn point
    /// </summary>
    /// <param name="spawner"></param>
    /// <param name="spawnPoint"></param>
    public void Show(ShineSpawner spawner, ShineSpawner.SpawnPoint spawnPoint)
    {
      if (spawnPoint != null && spawner != null)
      {
        SpawnPoint = spawnPoint;
        Spawner = spawner;

        transform.parent = SpawnPoint.Location;
        transform.localPosition = Vector2.zero;
        transform.localRotation = Quaternion.Euler(0, 0, 0);
        transform.localScale = Vector2.zero;

        gameObject.SetSortingLayerRecursively(SpawnPoint.SortingLayer);
        this.IncSortingOrderRecursively(Spawner.baseOrderInLayer + SpawnPoint.SortingInc);

        RunAction(CreateShineAnimation().OnFinish(a =>
        {
          ReturnToPool();
        }));

        State = ShineState.Awake;
      }
      else
      {
        Debug.LogWarning(string.Format("Shine {0} can not show beacuse no spawner nor spawnpoint has been provided!", name));
      }
    }

    /// <summary>
    /// Creates an animation based on the given spawn point settings
    /// </summary>
    protected virtual NodeAction CreateShineAnimation()
    {
      float lifeTime = Random.Range(SpawnPoint.RandLifeTime.x, SpawnPoint.RandLifeTime.y);
      NodeActionScaleTo scale = new NodeActionScaleTo(lifeTime, Random.Range(SpawnPoint.RandScale.x, SpawnPoint.RandScale.y));

      SetOpacity(0);
      var alpha = new NodeActionSequence(
        new NodeActionAlphaTo(lifeTime * 0.5f, SpawnPoint.Opacity), 
        new NodeActionAlphaTo(lifeTime * 0.5f, 0)
      );

      var rotation = new NodeActionRotateToQuat(lifeTime, Quaternion.Euler(0, 0, Random.Range(SpawnPoint.RandRotation.x, SpawnPoint.RandRotation.y)));

      return new NodeActionParallel(
        scale,
        alpha,
        rotation
      );
    }

    protected override void OnActiveChanged(bool bEnable)
    {
      base.OnActiveChanged(bEnable);
      if (!bEnable && State == ShineState.Awake)
      {
        ReturnToPool();
      }
    }

    /// <summary>
    /// Returns the shine to its parents spawner
    /// </summary>
    public void ReturnToPool()
    {
      if (Spawner != null)
      {
        State = ShineState.Asleep;
        StopAllActions();

        this.IncSortingOrderRecursively(-Spawner.baseOrderInLayer - SpawnPoint.SortingInc);
        Spawner.ReturnToPool(this);
        Spawner = null;
      }
    }
	}
}
