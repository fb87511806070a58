// Stands in for UnityEngine.Resources: there are no assets here, so nothing is found.
namespace UnityEngine
{
    public class Resources
    {
        public static T Load<T>(string path) where T : Object { return null; }
    }
}
