/*
 * During Easter, keeps one randomly chosen egg prefab spawned at this object's origin. After each
 * egg is destroyed, it waits 10–20 seconds before spawning the next.
 */
using UnityEngine;
using CalterelTouch;
using System.Collections;

namespace Friends.Easter
{
	public class EasterEggSpawner : MonoBehaviour
	{
		#region Properties
		
		public GameObject CurrentEgg { get { return m_CurrentEgg; } protected set { m_CurrentEgg = value; } }
		public virtual Transform Transform { get { m_Transform = m_Transform ?? GetComponent<Transform>(); return m_Transform; } }
		
		#endregion
		
		[Tooltip("The egg prefabs that can spawn here")]
		[SerializeField] protected GameObject[] m_EggPrefabs;
		[SerializeField, HideInInspector] protected GameObject m_CurrentEgg;
		[System.NonSerialized] protected Transform m_Transform;
		
		#region Methods
		
		public virtual void Reset()
		{
		}
		
		protected virtual void Awake()
		{
			// Disabled outside Easter, and Unity calls Start only once the component is enabled.
			enabled = Friends.Easter.Easter.IsEasterNow;
		}
		
		protected virtual IEnumerator Start()
		{
			CleanUp();
			while (true)
			{
				CurrentEgg = SpawnEgg();
				// A destroyed egg compares false, so this polls once per second until the egg is
				// gone.
				while (CurrentEgg)
				{
					yield return new WaitForSeconds(1.0f);
				}
				yield return new WaitForSeconds(Random.Range(10.0f, 20.0f));
			}
		}
		
		protected virtual void OnDisable()
		{
			// Disabling the component destroys any live egg.
			CleanUp();
		}
		
		protected GameObject[] EggPrefabs { get { return m_EggPrefabs; } }
		
		protected GameObject SpawnEgg()
		{
			// The int overload of Range excludes the upper bound, so any prefab index can be
			// picked.
			GameObject instance = Instantiate(EggPrefabs[Random.Range(0, EggPrefabs.Length)]);
			Transform instanceTransform = instance.GetComponent<Transform>();
			instanceTransform.parent = Transform;
			instanceTransform.localPosition = Vector3.zero;
			instanceTransform.localRotation = Quaternion.identity;
			return instance;
		}
		
		protected void CleanUp()
		{
			if (CurrentEgg)
			{
				Destroy(CurrentEgg);
				CurrentEgg = null;
			}
		}
		#endregion
	}
}
