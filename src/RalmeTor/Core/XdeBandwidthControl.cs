/*
 * Pushes the inspector's publication period and compression level to the simulation client once
 * the scene manager finishes configuration, and lets both be changed later at run time.
 */
using UnityEngine;
using RalmeTor.Core.Component;
using System.Threading.Tasks;
using Zenject;

namespace RalmeTor.Core
{
    [AddComponentMenu("XDE/Xde Bandwidth Control")]
    public class XdeBandwidthControl : MonoBehaviour
    {
        [Inject]
        XsmSceneManager m_manager;

        [Tooltip("Graphical publication period (ms)")]
        public double publishPeriod;

        [Range(0, 3)]
        [Tooltip("Compression level, between 0 and 3")]
        public int compressionLevel;

        public void Start()
        {
            // Because the handler is subscribed in Start, the settings are sent only if
            // configuration completes after this point.
            m_manager.OnPostConfiguration += async () =>
            {
                // A period of 0 or less is not sent, while the compression level is sent every
                // time.
                if (publishPeriod > 0f)
                {
                    await SetPublishPeriodAsync(publishPeriod);
                }
                await SetPublishCompressionLevelAsync(compressionLevel);
            };
        }

        public async Task SetPublishPeriodAsync(double value)
        {
            // The field is updated before the call, so it holds the requested value even if the
            // call fails.
            publishPeriod = value;
            await m_manager.Client.SET_PUBLISH_PERIOD_MSAsync(value);
        }

        public async void SetPublishPeriod(double value)
        {
            await SetPublishPeriodAsync(value);
        }

        public async Task SetPublishCompressionLevelAsync(int level)
        {
            compressionLevel = level;
            await m_manager.Client.SET_PUBLISH_COMPRESSION_LEVELAsync(level);
        }

        public async void SetPublishCompressionLevel(int level)
        {
            await SetPublishCompressionLevelAsync(level);
        }

    }
}
