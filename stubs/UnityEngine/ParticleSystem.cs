// Stands in for UnityEngine.ParticleSystem and its EmissionModule, ShapeModule and MinMaxCurve (the modules keep their values on the system; nothing is drawn).
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        bool m_Playing, m_Emitting = true;
        MinMaxCurve m_Rate = 10f;
        Vector3 m_ShapeScale = Vector3.one;

        public bool isPlaying => m_Playing;
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);

        public void Play() { m_Playing = true; }
        public void Stop() { m_Playing = false; }
        /// <summary>
        /// Emits nothing in this stub, unlike Unity, where Emit spawns that many particles at once.
        /// </summary>
        public void Emit(int count) { }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public bool enabled { get => m_System.m_Emitting; set => m_System.m_Emitting = value; }
            public MinMaxCurve rateOverTime { get => m_System.m_Rate; set => m_System.m_Rate = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem m_System;

            internal ShapeModule(ParticleSystem system) { m_System = system; }

            public Vector3 scale { get => m_System.m_ShapeScale; set => m_System.m_ShapeScale = value; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { this.constant = constant; }

            public float constant { get; set; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }
    }
}
