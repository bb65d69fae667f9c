/*
 * At startup, if the SagoBiz controller exists, puts its Parents and Promo artboards on the
 * SagoBiz.Parents layer; an artboard that is absent is skipped.
 */
using UnityEngine;

namespace Friends {

    public class BootstrapLayerFix : MonoBehaviour {
        void Start() {
            if (SagoBiz.Controller.Instance) {
                ZenneVex.Artboard parents = SagoBiz.Controller.Instance.Parents.Content.GetComponent<ZenneVex.Artboard>();
                if (parents) {
                    parents.Layer = LayerMask.NameToLayer("SagoBiz.Parents");
                }

                ZenneVex.Artboard promo = SagoBiz.Controller.Instance.Promo.Content.GetComponent<ZenneVex.Artboard>();
                if (promo) {
                    promo.Layer = LayerMask.NameToLayer("SagoBiz.Parents");
                }
            }
        }
    }
}
