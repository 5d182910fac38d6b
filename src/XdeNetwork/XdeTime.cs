/*
 * Supplies time and delta time either from Unity's clock (Local) or from values received over the
 * network (Distant). It also pushes derived time and pulse vectors to global shader properties. In
 * Local mode, Tick refreshes the shader values; in Distant mode only SetDistantTIme or
 * StoptNetMode refresh them. GetLocalData and SetDistantData pack and unpack time and delta time
 * as two floats.
 */
using System;
using UnityEngine;
using Zenject;

namespace XdeNetwork
{
    /// <summary>
    /// Class holding XDE's time management
    /// with offline and online mechanisms
    /// </summary>
    public class XdeTime : ITickable
    {
        public enum TimeMode
        {
            Local,
            Distant
        }

        public TimeMode mode { get; private set; }

        public float deltaTime { get
            {
                return (mode == TimeMode.Local ? Time.deltaTime : _deltaTime);
            } }

        private float _deltaTime;

        public float time { get
            {
                return (mode == TimeMode.Local ? Time.time : _time);
            } }
        private float _time;

        /// <summary>
        /// <br/>x - x0 = time/20
        /// <br/>y - x0 = time
        /// <br/>z - x0 = time * 2
        /// <br/>w - x0 = time * 3
        /// </summary>
        public XdeTime()
        {
            mode = TimeMode.Local;
            // mode is Local at this point, so this stores Unity's current time.
            _time = time;
            netTimes = new float[2];
            // Two floats, so eight bytes.
            netData = new byte[netTimes.Length * sizeof(float)];
        }

        /// <summary>
        /// La synch de temps se fait maintenant côté syncvar, 
        /// on corrige ça en appelant cette méthode dans OnStartClient()
        /// </summary>
        public void StarttNetMode()
        {
            mode = TimeMode.Distant;
        }
        public void StoptNetMode()
        {
            mode = TimeMode.Local;
            UpdateShaderInfo();
        }
        public void SetDistantTIme(float total, float delta)
        {
            _time = total;
            _deltaTime = delta;
            UpdateShaderInfo();
        }

        /// <summary>
        /// Called every frame by Zenject's tick manager
        /// </summary>
        public void Tick()
        {
            if (mode == TimeMode.Local)
            {
                UpdateShaderInfo();
            }
        }

        public void UpdateShaderInfo()
        {
            Shader.SetGlobalVector("_NetTime", GetTimeVector());
            UpdatePulseVector();
            Shader.SetGlobalVector("_NetPulse", pulseVector);
        }

        private Vector4 pulseVector = Vector4.zero;
        private Vector4 GetTimeVector()
        {
            // For example, time 10 gives (0.5, 10, 20, 30).
            return new Vector4(time / 20f, time, time * 2f, time * 3f);
        }
        private void UpdatePulseVector()
        {
            // Each component adds delta time and wraps at its own period of 1, 1.5, 4 or 10
            // seconds. For example, x at 0.95 plus 0.1 becomes about 0.05.
            pulseVector.x = (pulseVector.x + deltaTime) % 1f;
            pulseVector.y = (pulseVector.y + deltaTime) % 1.5f;
            pulseVector.z = (pulseVector.z + deltaTime) % 4f;
            pulseVector.w = (pulseVector.w + deltaTime) % 10f;
        }

        float[] netTimes;
        byte[] netData;
        /// <summary>
        /// Returns the same array each time, and the next call overwrites it.
        /// </summary>
        public byte[] GetLocalData()
        {
            netTimes[0] = Time.time;
            netTimes[1] = Time.deltaTime;

            Buffer.BlockCopy(netTimes, 0, netData, 0, netData.Length);
            return netData;
        }
        public void SetDistantData(byte[] data)
        {
            // Copies data.Length bytes, so data must hold at most the eight bytes of two floats in
            // the layout GetLocalData writes. This method does not refresh the shader values.
            Buffer.BlockCopy(data, 0, netTimes, 0, data.Length);
            _time = netTimes[0];
            _deltaTime = netTimes[1];
        }
    }
}
