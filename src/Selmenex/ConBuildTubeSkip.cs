/*
 * Declares a component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace Selmenex
{
    public class ConBuildTubeSkip : MonoBehaviour
    {
        
    }
}
