using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs multiple precision QTE simultaneously.
/// </summary>
public class LWMultiplePrecisionQTE : LWQTE
{
	/// <summary>
	/// The precision qte prefab.
	/// </summary>
	public GameObject precisionQtePrefab;
	
	/// <summary>
	/// The scale of the precision QTE.
	/// </summary>
	public float precisionQteScale;
	
	/// <summary>
	/// List of delays for each of the precision QTEs (in seconds).
	/// </summary>
	private List<float> delays;
	
	/// <summary>
	/// List of generated QTEs.
	/// </summary>
	private List<GameObject> qteList;
	
	/// <summary>
	/// The current results for the QTE (-1.0 == N/A).
	/// </summary>
	private List<float> currentResults;
	
	/// <summary>
	/// Number of precision QTEs that have ended.
	/// </summary>
	private int currentEndedCount;
	
	/// <summary>
	/// Handler for when multiple precision QTEs have ended.
	/// </summary>
	private void OnMultiplePrecisionQTEResult(int qteIndex, float successPercentage)
	{
		this.currentResults[qteIndex] = successPercentage;
		this.currentEndedCount++;
		
		if (this.currentEndedCount == this.currentResults.Count)
		{
			// Send result array 
			this.resultTarget.SendMessage(this.OutputHandler, this.currentResults, SendMessageOptions.DontRequireReceiver);
		
			// Log
			this.LogFlurryEvent (string.Empty);
		}
	}
	
	private void OnMultiplePrecisionQTEResult_qte0(float successPercentage)
	{
		OnMultiplePrecisionQTEResult (0, successPercentage);
	}
	
	private void OnMultiplePrecisionQTEResult_qte1(float successPercentage)
	{
		OnMultiplePrecisionQTEResult (1, successPercentage);
	}

	private void OnMultiplePrecisionQTEResult_qte2(float successPercentage)
	{
		OnMultiplePrecisionQTEResult (2, successPercentage);
	}
		
	/// <summary>
	/// Called upon construction
	/// </summary>
	void Awake()
	{
		this.qteList = new List<GameObject>();
		this.currentResults = new List<float>();
		this.currentEndedCount = 0;
		this.Disable();
	}
	
	/// <summary>
	/// Called every frame while in enabled state to update the user's inputs.
	/// </summary>
	void Update()
	{
	}
	
	public void Setup(LWMultiplePrecisionQTEDescriptor qteDescriptor, int disabledIndex = -1)
	{
		// HACK - QTE descriptors have no idea if they are combat or not.
		this.combat = true;
		
		// Clear out old data.
		this.qteList = new List<GameObject>();
		this.currentResults = new List<float>();
		this.currentEndedCount = 0;
		
		// Initialize delays.
		this.delays = new List<float>(qteDescriptor.Delays);
		
		if (disabledIndex > -1 && disabledIndex < 3)
		{
			this.delays.RemoveAt(2);
		}
		
		for (int i = 0; i < qteDescriptor.Descriptors.Count; ++i)
		{
			if (i == disabledIndex)
				continue;
			
			GameObject newQte = Instantiate (this.precisionQtePrefab) as GameObject;
			newQte.transform.parent = this.transform;
			newQte.transform.localPosition = Vector3.zero;
			newQte.transform.localRotation = Quaternion.identity;
			newQte.transform.localScale = new Vector3(this.precisionQteScale, this.precisionQteScale, 1.0f);
			
			this.OutputHandler = qteDescriptor.Handler;
			
			this.qteList.Add (newQte);
			this.currentResults.Add (-1.0f);
			
			LWPrecisionQTE data = newQte.GetComponent<LWPrecisionQTE>();
			
			// Call "Setup" based on the descriptor.
			data.Setup(qteDescriptor.Descriptors[i], false);
			data.resultTarget = this.gameObject;

			int qteIndex = i;
			if (disabledIndex > -1 && disabledIndex < 3)
			{
				if (i > disabledIndex)
				{
					--qteIndex;
				}
			}
			data.OutputHandler = string.Format("OnMultiplePrecisionQTEResult_qte{0}", qteIndex);
		}
	}
	
	/// <summary>
	/// Enables the player to input commands.
	/// </summary>
	public void Enable()
	{
        for (int i = 0; i < this.delays.Count; ++i)
        {
            StartCoroutine(EnableAfter(qteList[i].GetComponent<LWPrecisionQTE>(), this.delays[i]));
        }

        this.enabled = true;
	}
	
	IEnumerator EnableAfter(LWPrecisionQTE qteToEnable, float time)
    {
        float timer = 0f;
        if (time == 0)
        {
            qteToEnable.Enable();
        }
        while (timer < time)
        {
            timer += TimeManager.Instance.GetUnscaledDeltaTime();
            if (timer >= time)
            {
                qteToEnable.Enable();
            }

            yield return null;
        }
    }

	/// <summary>
	/// Disables the player from being able to input commands.
	/// </summary>
	public void Disable()
	{
		foreach (GameObject qteObject in this.qteList)
		{
			qteObject.GetComponent<LWPrecisionQTE>().Disable();
		}
		
		this.enabled = false;
	}
	
	////////////////////////////////////////////////////////////////////////////////
	/// LWQTE overrides
	////////////////////////////////////////////////////////////////////////////////
	protected override void LogFlurryEvent(string success)
	{
		float totalSuccess = 0.0f;
		
		foreach(float currentResult in this.currentResults)
		{
			totalSuccess += currentResult;
		}
		
		Flurry.LogEvent (this.combat ? "QTE_COMBAT_MULTI_PRECISION" : "QTE_BOOK_MULTI_PRECISION", 
						 new string[] { "successes", string.Format("{0}/{1}", Mathf.RoundToInt(totalSuccess * 10f), this.currentResults.Count * 10) });
	}
}
