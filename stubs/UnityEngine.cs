// Stand-in for Unity's engine (UnityEngine): components, colours and the log, without the engine.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        public void StartCoroutine(IEnumerator routine)
        {
            // Runs the routine to its end at once, ignoring what it yields; Unity steps it over
            // frames.
            while (routine.MoveNext())
            {
            }
        }

        public void SendMessage(string methodName)
        {
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null);
        }
    }

    public record struct Color(float r, float g, float b, float a = 1f);

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }
}
