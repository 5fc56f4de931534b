/*
 * Keeps a fixed pool of Shine objects and, every SpawnInterval seconds, may show one at a random
 * active spawn point. OnAwake fills the queue from ShineTemplate, OnStart starts the Spawn
 * coroutine, and OnDie stops it and destroys every instance it created. ShineSpawnPoint components
 * add their points through RegisterSpawnPoint. A Shine hands itself back through ReturnToPool when
 * its animation ends or it is deactivated, and that call also restores its point to SpawnPoints.
 */
using TaldaRio.Extensions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TaldaRio
{
  public class ShineSpawner : Node
  {
    private Queue<Shine> pool = new Queue<Shine>();

    /// <summary>
    /// Holds every instantiated object so that OnDie can destroy them, including those currently
    /// out of the queue.
    /// </summary>
    [System.NonSerialized]
    private List<GameObject> objectPool = new List<GameObject>();

    private Coroutine spawnRoutine;

    public GameObject ShineTemplate;
    public int baseOrderInLayer = 0;

    public int PoolSize = 5;
    public float SpawnInterval = 2.0f;

    /// <summary>
    /// Chance per interval: a spawn happens when SpawnPercentage is at least Random.value, so 0.3
    /// spawns in roughly three intervals out of ten, and 0 never spawns.
    /// </summary>
    public float SpawnPercentage = 0.3f;
    /// <summary>
    /// When set, a used point is taken out of SpawnPoints until ReturnToPool adds it back.
    /// </summary>
    public bool UniqueSpawnPoints = true;

    public List<SpawnPoint> SpawnPoints = new List<SpawnPoint>();
    private List<SpawnPoint> activeSpawnPoints = new List<SpawnPoint>();

    protected override void OnAwake()
    {
      base.OnAwake();
      if (ShineTemplate != null && ShineTemplate.GetComponent<Shine>() != null)
      {
        // Runs only when the template carries a Shine. Instances start inactive, and the pool
        // stays at PoolSize because no more are created later.
        while (pool.Count < PoolSize)
        {
          var go = GameObject.Instantiate(ShineTemplate);
          go.SetActive(false);
          objectPool.Add(go);
          pool.Enqueue(go.GetComponent<Shine>());
        }
      }
    }

    protected override void OnStart()
    {
      base.OnStart();
      spawnRoutine = StartCoroutine(Spawn());
    }

    protected override void OnDie()
    {
      if (spawnRoutine != null)
      {
        StopCoroutine(spawnRoutine);
        spawnRoutine = null;
      }

      for (int i=0;i<this.objectPool.Count;i++)
      {
        if(objectPool[i]!=null)
          Utils.Destroy(objectPool[i], 0f);
      }

      this.pool.Clear();
      this.objectPool.Clear();
      base.OnDie();
    }

    /// <summary>
    /// Updates the spawn point list
    /// </summary>
    public void RegisterSpawnPoint(SpawnPoint spawnPoint)
    {
      // SpawnPoint does not override Equals here, so duplicates are found by reference.
      if (!this.SpawnPoints.Contains(spawnPoint))
      {
        this.SpawnPoints.Add(spawnPoint);
        UpdateActiveSpawnPoints();
      }
    }

    /// <summary>
    /// Unregisters an spawn point
    /// </summary>
    public void UnregisterSpawnPoint(SpawnPoint spawnPoint)
    {
      if (this.SpawnPoints.Contains(spawnPoint))
      {
        this.SpawnPoints.Remove(spawnPoint);
        UpdateActiveSpawnPoints();
      }
    }

    private void UpdateActiveSpawnPoints()
    {
      // Rebuilt from scratch each time: only points whose Location exists and passes IsActive are
      // eligible.
      activeSpawnPoints.Clear();
      for (int i = 0; i < SpawnPoints.Count; i++)
      {
        var point = SpawnPoints[i];
        if (point != null && point.Location != null && point.Location.IsActive())
        {
          activeSpawnPoints.Add(point);
        }
      }
    }

    private IEnumerator Spawn()
    {
      while (true)
      {
        yield return new WaitForSeconds(SpawnInterval);
        if (SpawnPercentage > 0 && SpawnPercentage >= Random.value)
        {
          if (SpawnPoints != null && SpawnPoints.Count > 0)
          {
            if (pool.Count > 0)
            {
              // Refreshed on each attempt because a Location may have been activated or
              // deactivated since the last one.
              UpdateActiveSpawnPoints();
              if (activeSpawnPoints.Count > 0)
              {
                var point = activeSpawnPoints.PickRandom();
                if (UniqueSpawnPoints)
                {
                  this.SpawnPoints.Remove(point);
                }

                // Not null here, because the pool count was checked above.
                Shine shine = GetShine();
                shine.SetActive(true);
                shine.StopAllActions();
                shine.Show(this, point);

              }
            }
          }
        }
      }
    }

    private Shine GetShine()
    {
      if (pool.Count == 0)
      {
        return null;
      }

      return pool.Dequeue();
    }

    public void ReturnToPool(Shine shine)
    {
      shine.SetActive(false);
      shine.StopAllActions();
      // Puts back a point removed for UniqueSpawnPoints without duplicating one that is still
      // listed.
      if (!SpawnPoints.Contains(shine.SpawnPoint))
      {
        SpawnPoints.Add(shine.SpawnPoint);
      }

      pool.Enqueue(shine);
    }



    [System.Serializable]
    public class SpawnPoint
    {
      public string SortingLayer;
      public int SortingInc;
      public Vector2 RandLifeTime = new Vector2(2, 3);
      public Vector2 RandScale = new Vector2(0.5f, 1.5f);
      public Vector2 RandRotation = new Vector2(0, 360);

      public float Opacity = 0.5f;
      public Transform Location;
    }

  }
}
