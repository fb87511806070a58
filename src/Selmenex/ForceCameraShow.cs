using UnityEngine;
using System.Collections;
using Selmenex.Utilities;

namespace Selmenex
{
    public class ForceCameraShow : MonoBehaviour
    {
        /// <summary>
        /// Start runs as a coroutine so the forced show happens after the first frame has rendered.
        /// </summary>
        IEnumerator Start()
        {
            //wait one frame to make sure sprite renderer has reset visibility
            yield return new WaitForEndOfFrame();
            RenderCamera.ForceShow();
        }

        private void Update()
        {

        }
    }
}
