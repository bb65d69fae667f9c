using System.Collections.Generic;
using UnityEngine;

namespace Friends.Bubble
{
    /**
    Hands out copies of a prefab, made beneath this object, and keeps the ones given back
    (inactive) for the next Get.
    */
    public class GameObjectPool : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("The object copied; best kept inactive")]
        protected GameObject m_Prefab;

        [System.NonSerialized]
        private List<GameObject> m_Free = new List<GameObject>();

        /**
        Returns an active copy; each IPooledObject on it is told this pool.
        */
        public GameObject Get()
        {
            GameObject instance;
            if( m_Free.Count > 0 )
            {
                instance = m_Free[m_Free.Count - 1];
                m_Free.RemoveAt( m_Free.Count - 1 );
            }
            else
            {
                instance = Instantiate( m_Prefab );
                instance.GetComponent<Transform>().parent = GetComponent<Transform>();
                foreach( var pooled in instance.GetComponents<IPooledObject>() )
                    pooled.GameObjectPool = this;
            }
            
            instance.SetActive( true );
            return instance;
        }

        public void Release( GameObject instance )
        {
            instance.SetActive( false );
            m_Free.Add( instance );
        }
    }
}
