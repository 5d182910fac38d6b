/*
 * Estimates a display pose from the last three physics samples so motion can be smoothed between
 * simulation frames. UpdatePhyTimes shifts windows of physical times and integration step counts,
 * UpdateTimeValues turns the drift between Unity time and server time into alpha, and
 * UpdatePosition blends the caller's poses with alpha under the mode of the registered
 * XdeInterpolationParams. Until RegisterParams is called, the update methods return early and
 * UpdatePosition returns the newest pose.
 */
using UnityEngine;
using xde.unity.math;
using RalmeTor.Core;
using RalmeTor.Core.Component;
using RalmeTor.Core.Monitoring;
using Zenject;

namespace XdeNetwork
{
    public class XdeInterpolation
    {
        private double officialDT = 0.02;

        [Inject] private XsmSceneManager sceneManager;

        private float alpha;

        public float Alpha
        {
            get { return alpha; }
        }
    
        private float UrefTime;
        private double PrefTime;
    
        double pTime0,pTime1,pTime2;
        int step0,step1,step2;

        float unityRealTimeWhenUpdating, currentUnityRealTime;
        double rPTime;
        bool refDone=false;

    
        public void InitPhyTimeStep()
        {
            officialDT = XdeScene.Instance.timeStep;
        }

        public void ResetReference()
        {
            refDone = false;
        }
    
        public void InitReference()
        {
            if (monitor != null)
            {
                PrefTime = monitor.RealServerTime;
                // A non-positive server time means none has been received yet; refDone stays
                // false, so the next UpdatePhyTimes tries again.
                if (PrefTime <= 0.0) return;

                UrefTime = Time.realtimeSinceStartup;
                refDone = true;
        
                // Seeding all three timestamps with one value gives zero intervals, so
                // UpdateTimeValues keeps alpha at 1 until two more samples arrive.
                pTime0 = pTime1 = pTime2 = rPTime = PrefTime;
            }
        }


        public void UpdatePhyTimes()
        {
            if (monitor == null) return;

            unityRealTimeWhenUpdating = Time.realtimeSinceStartup;
                
            // get the number of integration steps processed by the physics engine
            xde_types.frame_stats stats = new xde_types.frame_stats();
            sceneManager.Client.GetFrameStats(ref stats);
            var step = stats.num_integration_steps;
        
            step0 = step1;
            step1 = step2;
            step2 = step;

            double RPTime = monitor.RealServerTime;
            double PTime = monitor.PhysicalTime; // get last displayed physical time
            rPTime = RPTime;


            //rotate timestamps
            pTime0 = pTime1; 
            pTime1 = pTime2; 
            pTime2 = PTime;

            if (!refDone) InitReference();
        }



        public void UpdateTimeValues()
        {
            if (monitor == null) return;

            alpha = 1.0f;
            currentUnityRealTime = Time.realtimeSinceStartup;

            if (m_params != null && refDone)
            {
                float DT = (float) (pTime2-pTime1);  // time taken by the simulation process to compute the time step DT

                // A zero interval, as right after seeding, would divide by zero; alpha stays 1 and
                // the newest pose is shown.
                if(DT < Mathf.Epsilon) return;

                // Unity time elapsed since the reference minus server time elapsed since then.
                // Example: 1.01 s of Unity time, PrefTime 10.0 and rPTime 11.0 give 0.01; with DT
                // 0.02, alpha is 1.5, half a step beyond P2.
                float unityDT = (Time.realtimeSinceStartup - UrefTime) + (float)(PrefTime - rPTime); 

                alpha = unityDT / DT + 1;
            }
        }

        public void RegisterParams(XdeInterpolationParams p, XdePhysicalTimeMonitor m)
        {
            m_params = p;
            monitor = m;
        }
        
        public Displacement UpdatePosition(PositionTriplet pt)
        {
            var itpm = monitor != null && m_params != null ? m_params.mode : Mode.None;
            
            switch (itpm)
            {
                // no extrapolation
                case Mode.None:
                    return pt.P2;

                    // linear extrapolation
                case Mode.Extrapolation_Lin:
                    // alpha 1 yields P2 exactly; alpha 1.5 yields P2 + 0.5·(P2 − P1); values below
                    // 1 move back toward P1.
                    return new Displacement()
                    {
                        position = alpha * pt.P2.position + (1.0f - alpha) * pt.P1.position,
                        rotation = Quaternion.LerpUnclamped(pt.P1.rotation, pt.P2.rotation, alpha)
                    };

                    // quadratic extrapolation
                default:
                    var DT0 = pTime1-pTime0; double DT1 = pTime2-pTime1;

                    var ss0 = step1-step0;
                    var ss1 = step2-step1;

                    Displacement p = default(Displacement);
                    // If no integration step happened between two samples, the newest pose is
                    // returned without extrapolation.
                    if(ss0 == 0 || ss1 == 0)
                        p = pt.P2;
                    else 
                    {
                        
                        var speed1 = (float)(1/DT0) * (pt.P1.position - pt.P0.position);
                        var speed2 = (float)(1/DT1) * (pt.P2.position - pt.P1.position);


                        // Velocities in opposite directions (negative dot product) skip the
                        // acceleration term and use linear extrapolation.
                        if(Vector3.Dot(speed1,speed2) < 0)
                        {
                            p.position = alpha * pt.P2.position + (1.0f - alpha) * pt.P1.position;
                            p.rotation = Quaternion.LerpUnclamped(pt.P1.rotation, pt.P2.rotation, alpha);
                        }
                        else
                        {
                            var deltaT = (DT0 + DT1)/2.0;
                            
                            // Acceleration over the mean interval. Example: intervals of 0.02 s
                            // with speeds 1 and 1.2 along x give 10; with 0.01 s between the last
                            // UpdatePhyTimes and UpdateTimeValues, the added offset is
                            // 0.5·0.0001·10 = 0.0005.
                            var Dspeed = (float)(1/deltaT) * (speed2 - speed1);

                            var deltaRT = currentUnityRealTime - unityRealTimeWhenUpdating;
                            
                            p.position = alpha * pt.P2.position + (1.0f - alpha) * pt.P1.position + 0.5f*deltaRT*deltaRT*Dspeed;
                            p.rotation = Quaternion.LerpUnclamped(pt.P1.rotation, pt.P2.rotation, alpha);
                        }
                    }
                    return p;
            }
        }

        public enum Mode
        {
            None,
            Extrapolation_Lin,
            Extrapolation_Quad
        }

        private XdeInterpolationParams m_params;
        private XdePhysicalTimeMonitor monitor;
    }
}
