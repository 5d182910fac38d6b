/*
 * Drives an ergonomics scoring panel. Awake finds the child widgets by fixed names; each frame the
 * cotation scores are mirrored into image and text colours, and button presses are forwarded to
 * the cotation and exporter components. Subscriptions made in OnEnable keep the weight labels and
 * export buttons in step with state changes, while the cotation buttons and the time display are
 * polled in Update. Either component reference may be null, in which case the matching refreshes
 * and callbacks do nothing. On destroy, the component stops and resets the cotation and stops any
 * running record or replay.
 */
using System.IO;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace RalmeTor.Ergo
{
	using Posture = xde.ergo.posture;
	using HandsEventHandler = xde.ergo.evt.cotation_hands_event_handler;
	using Hands = xde.ergo.cotation_objects;
	using Hand = xde.ergo.cotation_object;
	using Strings = xde_types.ergo.strings;

	[AddComponentMenu("XDE/Ergo/Xde Posture Cotation Popup")]
    public class XdePostureCotationPopup : MonoBehaviour
    {
		
		#region Public Properties
		
		public XdeGenericPostureCotation cotation; // Set in inspector or from external script
		public XdePostureCotationExporter cotationExporter; // Set in inspector or from external script
		
		#endregion
		
		#region Protected Properties
		
		protected List<RawImage> cotationImages = new List<RawImage>();
		protected List<Text> cotationScoreTexts = new List<Text>();
		protected List<Image> cotationScoreImages = new List<Image>();
		
		/// <summary>
		/// Entry i gives the cotation score index that colours Images/Image(i+1); its length sets
		/// how many images Awake looks up.
		/// </summary>
		protected int[] cotationImageIds = { 0, 1, 2, 8, 9, 10, 16, 17, 18, 18, 18, 18, 18, 18 };
		/// <summary>
		/// Entry i gives the score index shown by Scores/Score(i+1), both as text and as colour.
		/// </summary>
		protected int[] cotationScoreIds = { 7, 15, 22, 23, 24 };
		/// <summary>
		/// Indexed by the integer part of a score, so image scores must stay between 0 and 9.
		/// </summary>
		protected Color[] cotationImageColors = { new Color(246.0f/255.0f, 244.0f/255.0f, 244.0f/255.0f),
													new Color(0.0f/255.0f, 150.0f/255.0f, 0.0f/255.0f),
													new Color(0.0f/255.0f, 150.0f/255.0f, 0.0f/255.0f),
													new Color(255.0f/255.0f, 225.0f/255.0f, 0.0f/255.0f),
													new Color(255.0f/255.0f, 225.0f/255.0f, 0.0f/255.0f),
													new Color(255.0f/255.0f, 150.0f/255.0f, 0.0f/255.0f),
													new Color(255.0f/255.0f, 150.0f/255.0f, 0.0f/255.0f),
													new Color(189.0f/255.0f, 17.0f/255.0f, 17.0f/255.0f),
													new Color(189.0f/255.0f, 17.0f/255.0f, 17.0f/255.0f),
													new Color(189.0f/255.0f, 17.0f/255.0f, 17.0f/255.0f),
												};
		/// <summary>
		/// Same score-to-colour scale as the images, except that a score of 0 shows white.
		/// </summary>
		protected Color[] cotationScoreColors = { Color.white,
													new Color(0.0f/255.0f, 150.0f/255.0f, 0.0f/255.0f),
													new Color(0.0f/255.0f, 150.0f/255.0f, 0.0f/255.0f),
													new Color(255.0f/255.0f, 225.0f/255.0f, 0.0f/255.0f),
													new Color(255.0f/255.0f, 225.0f/255.0f, 0.0f/255.0f),
													new Color(255.0f/255.0f, 150.0f/255.0f, 0.0f/255.0f),
													new Color(255.0f/255.0f, 150.0f/255.0f, 0.0f/255.0f),
													new Color(189.0f/255.0f, 17.0f/255.0f, 17.0f/255.0f),
													new Color(189.0f/255.0f, 17.0f/255.0f, 17.0f/255.0f),
													new Color(189.0f/255.0f, 17.0f/255.0f, 17.0f/255.0f),
												  };
		
		protected GameObject cotationPanel;
		protected GameObject weightPanel;
		protected GameObject exportPanel;
		protected GameObject musclePanel;
		protected GameObject forcePanel;
		protected GameObject beginCotationButton;
		protected GameObject endCotationButton;
		protected Text rightWeightValue;
		protected Text leftWeightValue;
		protected Toggle muscleToggle;
		protected Toggle forceToggle;
		protected Text exportTime;
		protected InputField exportFile;
		protected GameObject beginExportButton;
		protected GameObject endExportButton;
		protected GameObject beginReplayButton;
		protected GameObject endReplayButton;
		protected GameObject pauseReplayButton;
		protected GameObject resumeReplayButton;
		protected Text warningMessage;
		
		#endregion
		
		#region Public Methods
		
		#endregion
		
		#region Monobehaviour Callbacks

		/// <summary>
		/// Every lookup assumes the prefab's child names and paths exist; a missing child throws
		/// here.
		/// </summary>
		void Awake()
		{
			cotationPanel = transform.Find("Cotation").gameObject;
			weightPanel = transform.Find("Weight").gameObject;
			exportPanel = transform.Find("Export").gameObject;
			musclePanel = transform.Find("Muscle").gameObject;
			forcePanel = transform.Find("Force").gameObject;
			
			beginCotationButton = cotationPanel.transform.Find("StartButton").gameObject;
			endCotationButton = cotationPanel.transform.Find("StopButton").gameObject;
			muscleToggle = musclePanel.transform.Find("MuscleToggle").GetComponent<Toggle>();
			forceToggle = forcePanel.transform.Find("ForceToggle").GetComponent<Toggle>();
			rightWeightValue = weightPanel.transform.Find("RightWeightValue").GetComponent<Text>();
			leftWeightValue = weightPanel.transform.Find("LeftWeightValue").GetComponent<Text>();
			
			// Image and score widgets are stored in the same order as the id arrays, so index i in
			// each list refers to the same slot.
			for(int i = 0; i < cotationImageIds.Length; ++i)
				cotationImages.Add(cotationPanel.transform.Find("Images/Image" + (i+1)).GetComponent<RawImage>());
			for(int i = 0; i < cotationScoreIds.Length; ++i)
			{
				cotationScoreTexts.Add(cotationPanel.transform.Find("Scores/Score" + (i+1) + "/Text").GetComponent<Text>());
				cotationScoreImages.Add(cotationPanel.transform.Find("Scores/Score" + (i+1) + "/Image").GetComponent<Image>());
			}
			
			exportTime = exportPanel.transform.Find("Time").GetComponent<Text>();
			exportFile = exportPanel.transform.Find("FileName").GetComponent<InputField>();
			beginExportButton = exportPanel.transform.Find("BeginExportButton").gameObject;
			endExportButton = exportPanel.transform.Find("EndExportButton").gameObject;
			beginReplayButton = exportPanel.transform.Find("BeginReplayButton").gameObject;
			endReplayButton = exportPanel.transform.Find("EndReplayButton").gameObject;
			pauseReplayButton = exportPanel.transform.Find("PauseReplayButton").gameObject;
			resumeReplayButton = exportPanel.transform.Find("ResumeReplayButton").gameObject;
			
			warningMessage = transform.Find("WarningMessage").GetComponent<Text>();
		}
		
		/// <summary>
		/// Subscriptions use the references held at enable time; OnDisable must remove exactly the
		/// same handlers to avoid duplicate calls after re-enabling.
		/// </summary>
		void OnEnable()
		{
			if(cotation != null)
				cotation.WeightChanged += RefreshWeightPanel;
			if(cotationExporter != null)
			{
				cotationExporter.RecordStarted += RefreshExportButtons;
				cotationExporter.RecordEnded += RefreshExportButtons;
				cotationExporter.ReplayStarted += RefreshExportButtons;
				cotationExporter.ReplayPaused += RefreshExportButtons;
				cotationExporter.ReplayResumed += RefreshExportButtons;
				cotationExporter.ReplayEnded += RefreshExportButtons;
			}
			// Refreshes everything once, because events raised while the popup was disabled were
			// not received.
			RefreshPanels();
		}
		
		void OnDisable()
		{
			if(cotation != null)
				cotation.WeightChanged -= RefreshWeightPanel;
			if(cotationExporter != null)
			{
				cotationExporter.RecordStarted -= RefreshExportButtons;
				cotationExporter.RecordEnded -= RefreshExportButtons;
				cotationExporter.ReplayStarted -= RefreshExportButtons;
				cotationExporter.ReplayPaused -= RefreshExportButtons;
				cotationExporter.ReplayResumed -= RefreshExportButtons;
				cotationExporter.ReplayEnded -= RefreshExportButtons;
			}
		}

		void OnDestroy()
		{
			// Stops and resets the cotation and halts any record or replay, so work does not
			// continue after the panel is gone.
			cotation?.StopCotation();
			cotation?.ResetCotation();
			cotationExporter?.StopCurrentOperation();
		}
		
		/// <summary>
		/// Buttons, images, scores and time are polled every frame; weight and export buttons rely
		/// on events instead.
		/// </summary>
		void Update()
		{
			RefreshCotationButtons();
			RefreshCotationImages();
			RefreshCotationScores();
			RefreshExportTime();
		}
		
		#endregion
		
		#region Protected Methods
		
		protected void RefreshPanels()
		{
			RefreshCotationButtons();
			RefreshExportFileName();
			RefreshExportButtons();
			RefreshWeightPanel();
			RefreshMusclePanel();
			RefreshForcePanel();
		}
		
		protected void RefreshWeightPanel()
		{
			if(cotation == null) return;
			// Formatted with the current culture because the labels are for display only, unlike
			// the invariant format used in files.
			rightWeightValue.text = cotation.RightObjectWeight.ToString(CultureInfo.CurrentCulture.NumberFormat);
			leftWeightValue.text = cotation.LeftObjectWeight.ToString(CultureInfo.CurrentCulture.NumberFormat);
		}

		/// <summary>
		/// Matches the WeightChanged event's signature; the hand and weight arguments are ignored
		/// and both labels are reread.
		/// </summary>
		protected void RefreshWeightPanel(bool isRightHand, float weight)
		{
			RefreshWeightPanel();
		}

		protected void RefreshMusclePanel()
		{
			// The muscle and force options exist only on XdePostureCotation, so other cotation
			// types leave the toggles unchanged.
			XdePostureCotation xdeCotation = cotation as XdePostureCotation;
			if(xdeCotation != null) muscleToggle.isOn = xdeCotation.useMuscle;
		}

		protected void RefreshForcePanel()
		{
			XdePostureCotation xdeCotation = cotation as XdePostureCotation;
			if(xdeCotation != null) forceToggle.isOn = xdeCotation.useForce;
		}

		protected void RefreshCotationButtons()
		{
			if(cotation == null) return;
			beginCotationButton.SetActive(!cotation.CotationIsActive);
			endCotationButton.SetActive(cotation.CotationIsActive);
		}
		
		protected void RefreshCotationImages()
		{
			if(cotation == null) return;
			for(int i = 0; i < cotationImageIds.Length; ++i)
				cotationImages[i].color = cotationImageColors[(int)cotation.scores[cotationImageIds[i]]];
		}
		
		protected void RefreshCotationScores()
		{
			if(cotation == null) return;
			for(int i = 0; i < cotationScoreIds.Length; ++i)
			{
				cotationScoreTexts[i].text = cotation.scores[cotationScoreIds[i]].ToString();
				cotationScoreImages[i].color = cotationScoreColors[(int)cotation.scores[cotationScoreIds[i]]];
			}
		}
		
		protected void RefreshExportFileName()
		{
			if(cotationExporter == null) return;
			exportFile.text = cotationExporter.recordFile;
		}
		
		protected void RefreshExportButtons()
		{
			if(cotationExporter == null) return;
			// Both begin buttons hide during any operation, while end, pause and resume show only
			// for the matching state.
			beginExportButton.SetActive(!cotationExporter.IsOperating);
			endExportButton.SetActive(cotationExporter.IsRecording);
			beginReplayButton.SetActive(!cotationExporter.IsOperating);
			endReplayButton.SetActive(cotationExporter.IsReplaying);
			pauseReplayButton.SetActive(cotationExporter.IsReplaying && !cotationExporter.IsPaused);
			resumeReplayButton.SetActive(cotationExporter.IsReplaying && cotationExporter.IsPaused);
		}
		
		protected void RefreshExportTime()
		{
			if(cotationExporter == null) return;
			// Shows the record clock while recording, otherwise the replay clock.
			float time = cotationExporter.IsRecording ? cotationExporter.RecordTime : cotationExporter.ReplayTime;
			float hours = Mathf.Floor(time/3600.0f);
			float minutes = Mathf.Floor(time/60.0f)%60.0f;
			float seconds = Mathf.Floor(time)%60.0f;
			// For 3725.4 seconds, hours = 1, minutes = floor(62.09) % 60 = 2 and seconds = 3725 %
			// 60 = 5, giving "1:02:05".
			exportTime.text = string.Format("{0}:{1:00}:{2:00}", hours, minutes, seconds);
		}
		
		/// <summary>
		/// Shows the message and clears it after two seconds through a coroutine.
		/// </summary>
		protected void SetWarningMessage(string message)
		{
			warningMessage.text = message;
			StartCoroutine(SetWarningMessageInDt(2.0f, ""));
		}
		
		protected IEnumerator SetWarningMessageInDt(float dt, string message)
		{
			yield return new WaitForSeconds(dt);
			warningMessage.text = message;
		}
		
		#endregion
		
		#region Callbacks
		
		public void OnResetCotation()
		{
			cotation?.ResetCotation();
		}

		public void OnStartCotation()
		{
			cotation?.StartCotation();
			RefreshCotationButtons();
		}

		public void OnStopCotation()
		{
			cotation?.StopCotation();
			RefreshCotationButtons();
		}
		
		public void OnSetRightObjectWeightUp()
		{
			// Weights step by whole units; the decrement handlers below clamp at 0.
			cotation?.SetRightObjectWeight(cotation.RightObjectWeight + 1);
		}
		
		public void OnSetRightObjectWeightDown()
		{
			cotation?.SetRightObjectWeight(Mathf.Max(0, cotation.RightObjectWeight - 1));
		}
		
		public void OnSetLeftObjectWeightUp()
		{
			cotation?.SetLeftObjectWeight(cotation.LeftObjectWeight + 1);
		}
		
		public void OnSetLeftObjectWeightDown()
		{
			cotation?.SetLeftObjectWeight(Mathf.Max(0, cotation.LeftObjectWeight - 1));
		}

		public void OnSetUseMuscle()
		{
			XdePostureCotation xdeCotation = cotation as XdePostureCotation;
			if(xdeCotation != null) xdeCotation.useMuscle = muscleToggle.isOn;
		}

		public void OnSetUseForce()
		{
			XdePostureCotation xdeCotation = cotation as XdePostureCotation;
			if(xdeCotation != null) xdeCotation.useForce = forceToggle.isOn;
		}
		
		/// <summary>
		/// Copies the typed path into the exporter; every record, replay or report action uses
		/// recordFile.
		/// </summary>
		public void OnRecordFileBrowse()
		{
			if(cotationExporter != null)
				cotationExporter.recordFile = exportFile.text;
		}
		
		public void OnStartRecording()
		{
			if(cotationExporter == null) return;
			if(cotationExporter.recordFile.Length == 0)
			{
				SetWarningMessage("Please specify a valid export file.");
				return;
			}
			cotationExporter.StartRecording();
		}
		
		public void OnStopRecording()
		{
			cotationExporter?.StopRecording();
		}
		
		public void OnStartReplaying()
		{
			if(cotationExporter == null) return;
			// Replay also needs the file to exist, whereas recording only needs a non-empty path.
			if(cotationExporter.recordFile.Length == 0 || !File.Exists(cotationExporter.recordFile))
			{
				SetWarningMessage("Please specify a valid replay file.");
				return;
			}
			cotationExporter.StartReplaying();
		}
		
		public void OnStopReplaying()
		{
			cotationExporter?.StopReplaying();
		}
		
		public void OnPauseReplay()
		{
			cotationExporter?.PauseCurrentOperation();
		}
		
		public void OnResumeReplay()
		{
			cotationExporter?.ResumeCurrentOperation();
		}
		
		public void OnExportInstantReport()
		{
			if(cotationExporter == null) return;
			if(cotationExporter.recordFile.Length == 0)
			{
				SetWarningMessage("Please specify a valid export file.");
				return;
			}
			// A false result is reported as the exporter being busy; ExportInstantReport runs the
			// same check again before writing.
			if(!cotationExporter.CheckExporter(false))
			{
				SetWarningMessage("Exporter is already at work.");
				return;
			}
			cotationExporter.ExportInstantReport();
		}

        #endregion
    }
}
