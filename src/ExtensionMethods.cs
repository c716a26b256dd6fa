/*
 * Lists a GameObject's direct children lazily; a null object yields an empty sequence.
 */
using System.Collections.Generic;
using UnityEngine;

    public static class ExtensionMethods
    {

        public static IEnumerable<GameObject> GetChilds(this GameObject obj)
        {
            if (obj == null) yield break;

            foreach (Transform t in obj.transform)
                yield return t.gameObject;

        }

    }
