// Stands in for UnityEngine.ScriptableObject: a data object that lives outside the scene.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var o = (T)System.Activator.CreateInstance(typeof(T), true);
            Cloner.Fill(o);
            Engine.Call(o, "Awake");
            Engine.Call(o, "OnEnable");
            return o;
        }
    }
}
