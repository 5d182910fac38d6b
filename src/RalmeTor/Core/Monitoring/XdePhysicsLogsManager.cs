using System.Threading.Tasks;
using Zenject;
using UnityEngine;
using RalmeTor.Core;
using RalmeTor.Core.Component;

namespace RalmeTor.Core.Monitoring
{
	/// <summary>
	/// Textual logging, on a per behaviour basis
	/// </summary>
	[AddComponentMenu("XDE/Monitoring/Xde Physics Logs Manager")]
	public class XdePhysicsLogsManager : XdeBehaviour
	{
		/// <summary>
		/// the underlying component
		/// </summary>
		[Inject]
		private UCPhysicsLogsManager m_component;

		[Inject]
		void Register()
		{
			if (EnabledInHierarchy(this))
			{
				m_component.RegisterBehaviour(this);
			}
		}

		/// <summary>
		/// The underlying UnityComponent
		/// </summary>
		public override IUnityComponent UnityComponent
		{
			get { return m_component; }
		}

		/// <summary>
		/// the behaviours selected for logging
		/// </summary>
		public XdeBehaviour[] selectedBehaviours;

		/// <summary>
		/// the labels of the log ids (same order)
		/// </summary>
		[ReadOnly]
		public string[] labels;

		/// <summary>
		/// background fetch of labels
		/// </summary>
		public async void FetchLabels()
		{
			// async void: exceptions are not seen by the caller, and labels is set only when the
			// fetch completes.
			labels = await FetchLabelsAsync();
        }

		/// <summary>
		/// async fetching labels
		/// </summary>
		public async Task<string[]> FetchLabelsAsync()
        {
			// Awaited again only to unwrap the result; the component does the fetch.
			return await m_component.GetLabels();
        }
	}
}
