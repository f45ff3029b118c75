/*
 * Runs a sequence of up to three keyboard precision QTEs, each cloned from a prefab as a child,
 * and gathers their scores. Setup builds the children, gives input only to the first, and names a
 * per-index result handler for each. Enable then starts each child after its own delay. As each
 * child reports, its score is stored and input passes to the next child one frame later. Once
 * every child has reported, the score list is sent to the result target and logged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LWKeyboardMultiplePrecisionQTE : LWQTE {


    public GameObject precisionQtePrefab;


    public float precisionQteScale;
    private List<float> delays;

    private List<GameObject> qteList;
    private List<float> currentResults;
    private int currentEndedCount;

    #region message callbacks
    /// <summary>
    /// Results are collected into slots that start at -1. Once the number of reports matches the
    /// number of children, the whole list goes out through OutputHandler.
    /// </summary>
    private void OnMultiplePrecisionQTEResult(int qteIndex, float successPercentage) {
        currentResults[qteIndex] = successPercentage;
        currentEndedCount++;
        if( currentEndedCount == currentResults.Count ) {
            resultTarget.SendMessage(OutputHandler, currentResults, SendMessageOptions.DontRequireReceiver);
            LogFlurryEvent(string.Empty);
        }
    }

    private void OnMultiplePrecisionQTEResult_qte0(float successPercentage) {
        this.OnMultiplePrecisionQTEResult(0, successPercentage);
        // This assumes at least two children exist; the third-child handler below checks before
        // chaining.
        StartCoroutine(this.EnableQteInput(this.qteList[1].GetComponentInChildren<LWKeyboardPrecisionQTE>()));
    }

    private void OnMultiplePrecisionQTEResult_qte1(float successPercentage) {
        this.OnMultiplePrecisionQTEResult(1, successPercentage);
        if( this.qteList.Count > 2 ) {
            StartCoroutine(this.EnableQteInput(this.qteList[2].GetComponentInChildren<LWKeyboardPrecisionQTE>()));            
        }
    }

    private void OnMultiplePrecisionQTEResult_qte2(float successPercentage) {
        this.OnMultiplePrecisionQTEResult(2, successPercentage);        
    }

    private IEnumerator EnableQteInput(LWKeyboardPrecisionQTE qte) {
        // Waiting one frame before enabling input means the keypress that finished the previous
        // child does not also reach the next one.
        yield return 0;
        qte.EnableInput();
    }
    #endregion

    private void Awake() {
        this.qteList = new List<GameObject>();
        this.currentResults = new List<float>();
        this.currentEndedCount = 0;
        this.Disable();
    }

    private void Update() {
        
    }

    /// <summary>
    /// A disabledIndex from 0 to 2 leaves that descriptor out; -1 or any other value builds every
    /// descriptor.
    /// </summary>
    public void Setup(LWMultiplePrecisionQTEDescriptor qteDescriptor, int disabledIndex = -1) {
        combat = true;
        this.qteList = new List<GameObject>();
        this.currentResults = new List<float>();
        this.currentEndedCount = 0;
        delays = new List<float>(qteDescriptor.Delays);

        // Disable a QTE with index disabledIndex. If not disabled, it will be set to -1 (default)
        if( disabledIndex > -1 && disabledIndex < 3 ) {
            // The delay at index 2 is removed whichever index is disabled, so the delay list is
            // one shorter, like the QTE list.
            this.delays.RemoveAt(2);
        }
        for( int i = 0; i < qteDescriptor.Descriptors.Count; i++ ) {
            // Don't instatiate that QTE to disable it. It'll skip to the next index.
            if(i == disabledIndex) {
                continue;
            }
            GameObject qteObject = (GameObject) Instantiate(this.precisionQtePrefab);
            qteObject.transform.parent = this.transform;
            qteObject.transform.localPosition = Vector3.zero;
            qteObject.transform.localRotation = Quaternion.identity;
            qteObject.transform.localScale = new Vector3(this.precisionQteScale, this.precisionQteScale, 1f);
            this.OutputHandler = qteDescriptor.Handler;
            this.qteList.Add(qteObject);
            this.currentResults.Add(-1);
            LWKeyboardPrecisionQTE qteScript = qteObject.GetComponent<LWKeyboardPrecisionQTE>();
            qteScript.Setup(qteDescriptor.Descriptors[i], false);
            if( i > 0 ) {
                // Only the first child takes input at the start; the others are switched on in
                // turn by the result handlers.
                qteScript.DisableInput();
            }
            qteScript.resultTarget = this.gameObject;

            // The index should be shifted (If one is disabled), otherwise, a null handler will be in the .Net reflection find handler
            int handlerIndex=i;
            // For example, with disabledIndex 1, the descriptor at i = 2 becomes child 1 and
            // reports to the _qte1 handler, which keeps handler indices aligned with qteList and
            // currentResults.
            if( disabledIndex > -1 && disabledIndex < 3 && i > disabledIndex ) {
                handlerIndex--;
            }
            qteScript.OutputHandler = string.Format( "OnMultiplePrecisionQTEResult_qte{0}", handlerIndex );
        }
    }
    

    public void Enable() {
        // delays[i] is paired with qteList[i], so this relies on the delay list being no longer
        // than the list of children.
        for( int i = 0; i < this.delays.Count; i++ ) {
            StartCoroutine(this.EnableAfter(this.qteList[i].GetComponent<LWKeyboardPrecisionQTE>(), this.delays[i]));
        }
        this.enabled = true;
    }

    /// <summary>
    /// A zero delay enables the child at once, and the loop is skipped. Otherwise unscaled time is
    /// summed per frame: with 0.5 s and 0.2 s frames, the child is enabled on the third frame, at
    /// 0.6.
    /// </summary>
    private IEnumerator EnableAfter(LWKeyboardPrecisionQTE qteToEnable, float time) {
        float timer = 0f;
        if(time == 0) {
            qteToEnable.Enable();
        }
        while(timer < time) {
            timer += TimeManager.Instance.GetUnscaledDeltaTime();
            if(timer >= time) {
                qteToEnable.Enable();
            }
            yield return null;
        }
    }

    public void Disable() {
        foreach( GameObject qteObject in this.qteList ) {
            qteObject.GetComponent<LWKeyboardPrecisionQTE>().Disable();
        }
        this.enabled = false;
    }

    /// <summary>
    /// Scores are summed and reported in tenths. For example, 0.8, 0.5 and 1.0 give a sum of 2.3,
    /// logged as "23/30".
    /// </summary>
    protected override void LogFlurryEvent(string success) {
        float scores = 0f;
        foreach( float score in this.currentResults ) {
            scores += score;
        }
        Flurry.LogEvent( this.combat?"QTE_COMBAT_MULTI_PRECISION":"QTE_BOOK_MULTI_PRECISION", "successes", string.Format("{0}/{1}", Mathf.RoundToInt(scores*10f), this.currentResults.Count*10) );
    }
}
