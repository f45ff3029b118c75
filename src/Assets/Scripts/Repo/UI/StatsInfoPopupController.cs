/*
 * Popup that pages through the child sections under SectionsRoot, showing one at a time with
 * wrap-around next and previous buttons. Awake collects the sections, sorts them by name, hides
 * them all and shows the first. Each click plays a sound, moves the index and calls
 * SetCurrentSection, which hides the old section and shows the new one with their exit and intro
 * animations skipped. A counter label appears only when there is more than one section.
 */
using System;
using com.lilly.uni.text;
using UnityEngine;


public class StatsInfoPopupController : PopupController
{
    public GameObject objNextButton;
    public GameObject objPrevButton;
    public UniTextBox objSectionsCtrlsLabel;

    ContentAnimationPlayer animPlayer;

    int totalSections;
    Transform[] allSections;
    int currentSection;

    GameObject currentSectionObject;

    void Awake()
    {
        base.Awake();

        UIEventListener listener = UIEventListener.Get(objNextButton);
        listener.onClick = OnNextSectionClicked;

        listener = UIEventListener.Get(objPrevButton);
        listener.onClick = OnPrevSectionClicked;

        Transform sectionsRoot = objContentsRoot.transform.FindChild("SectionsRoot");
        allSections = new Transform[sectionsRoot.childCount];
        int childIndex = 0;
        foreach (Transform child in sectionsRoot)
        {
            allSections[childIndex++] = child;
            child.gameObject.SetActive(false);
        }

        // Sorting by name makes section order follow the child names, not their order in the
        // hierarchy.
        Array.Sort(allSections, delegate (Transform x, Transform y)
        {
            return string.Compare(x.name, y.name);
        });

        currentSection = 0;
        currentSectionObject = null;

        var uniText = GetComponentsInChildren<UniTextBox>(true);
        foreach (var text in uniText) {
            text.purgeOnDisable = true;
        }

        SetCurrentSection();
    }

    protected override int BackButtonPriority()
    {
        return 100;
    }

    void SetCurrentSection()
    {
        // Null only on the first call from Awake, when no section is shown yet.
        if (currentSectionObject != null)
        {
            ContentAnimationPlayer prevAnimPlayer = new ContentAnimationPlayer(currentSectionObject, "Exit", null);
            prevAnimPlayer.SkipAnimation();

            currentSectionObject.SetActive(false);
        }

        currentSectionObject = allSections[currentSection].gameObject;
        currentSectionObject.SetActive(true);

        ContentAnimationPlayer curAnimPlayer = new ContentAnimationPlayer(currentSectionObject, "Intro", null);
        curAnimPlayer.SkipAnimation();

        if (allSections.Length > 1)
        {
            objSectionsCtrlsLabel.transform.parent.gameObject.SetActive(true);

            // The shown index is one-based: currentSection 2 of 5 sections reads 3/5.
            objSectionsCtrlsLabel.text = String.Format("{0:D}/{1:D}", currentSection+1, allSections.Length);

            objSectionsCtrlsLabel.FormatText();
        }
        else
        {
            objSectionsCtrlsLabel.transform.parent.gameObject.SetActive(false);
        }
    }

    void OnNextSectionClicked(GameObject sender)
    {
        AudioManager.instance.PlaySound("sfx_paper_select");

        currentSection++;
        // Wraps from the last section back to the first.
        if (currentSection >= allSections.Length)
        {
            currentSection = 0;
        }

        SetCurrentSection();
    }

    void OnPrevSectionClicked(GameObject sender)
    {
        AudioManager.instance.PlaySound("sfx_paper_select");

        currentSection--;
        // Stepping back from the first section wraps to the last.
        if (currentSection < 0)
        {
            currentSection = allSections.Length - 1;
        }

        SetCurrentSection();
    }
}
