// Stand-in for the maker's business library: the controller of the parents' and promotion screens, each a content object.
using UnityEngine;

namespace SagoBiz {
	public class Controller : MonoBehaviour {
		[System.Serializable]
		public class Page {
			public GameObject Content;
		}

		private static Controller s_Instance;

		public Page Parents = new Page();
		public Page Promo = new Page();

		public static Controller Instance {
			get {
				if (!s_Instance) s_Instance = FindObjectOfType<Controller>();
				return s_Instance;
			}
		}
	}
}
