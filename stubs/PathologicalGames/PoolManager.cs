// Stand-in for PathologicalGames' PoolManager, a small working replacement: named pools that
// reuse despawned instances. With no prefab assets, the host gives each pool a maker per prefab name.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        public static readonly Dictionary<string, SpawnPool> Pools = new Dictionary<string, SpawnPool>();
    }

    public class SpawnPool : MonoBehaviour
    {
        /// <summary>The stand-in's own setting: makes an inactive instance of the named prefab.</summary>
        public readonly Dictionary<string, Func<GameObject>> Makers = new Dictionary<string, Func<GameObject>>();

        private readonly List<Transform> instances = new List<Transform>();
        private readonly HashSet<Transform> despawned = new HashSet<Transform>();

        /// <summary>A pool is known by its object's name.</summary>
        private void Awake()
        {
            PoolManager.Pools[name] = this;
        }

        public Transform Spawn(string prefabName) => Activate(Take(prefabName));

        public Transform Spawn(string prefabName, Vector3 pos, Quaternion rot)
        {
            var instance = Take(prefabName);
            instance.position = pos;
            instance.rotation = rot;
            return Activate(instance);
        }

        private Transform Take(string prefabName)
        {
            var instance = instances.Find(t => t.name == prefabName && despawned.Contains(t));
            if (instance)
            {
                despawned.Remove(instance);
                return instance;
            }
            var made = Makers[prefabName]();
            made.name = prefabName;
            instances.Add(made.transform);
            return made.transform;
        }

        private static Transform Activate(Transform instance)
        {
            instance.gameObject.SetActive(true);
            return instance;
        }

        public void Despawn(Transform instance)
        {
            instance.gameObject.SetActive(false);
            despawned.Add(instance);
        }

        public void Despawn(Transform instance, float seconds) => StartCoroutine(DespawnLater(instance, seconds));

        private IEnumerator DespawnLater(Transform instance, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            Despawn(instance);
        }
    }
}
