/*
 * Handles a click on a story's end button: chapter and book ends open the end-chapter page in the
 * scroll, and a death end hands control to the book. While character progression has not yet been
 * viewed, a chapter or book end also plays the progression, may log the end, and saves a
 * checkpoint one frame later. The viewed flag is set after any end that doesn't throw. When the
 * end page exits, the book moves on with the same outcome.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

public class StoryEndButtonController : GenericButtonController
    {
        // Public variables
        [HideInInspector]
        public StorySchema.OutcomeEnd endOutcome;

        // Public properties
        public bool NeverClicked
        {
            get
            {
                // Stays true until OnClicked sets the viewed flag at its end, so every read inside
                // OnClicked sees the value from before the click.
                return !LWApplication.GetInstance().CurrentGame.CharacterProgressionViewed;
            }
        }

        public void Show()
        {
        }

        public bool IsPlayed
        {
            get { return false; }
        }

        // Events override

        protected override void OnClicked(GameObject sender)
        {
            switch (endOutcome.scope)
            {
                case StorySchema.EndScope.Chapter:
                case StorySchema.EndScope.Book:
                    {
                        LWApplication app = LWApplication.GetInstance();
                        EndChapterPage.PageInputData inputData = new EndChapterPage.PageInputData();
                        inputData.playCharacterProgression = NeverClicked;
                        // Only a Book scope marks the last chapter; a Chapter scope leaves this
                        // false.
                        inputData.lastChapter = (endOutcome.scope == StorySchema.EndScope.Book);
                        if (NeverClicked)
                        {
                            inputData.shouldLogOnFlurry = app.CurrentGame.ShouldLogEndChapterOnFlurry();
                            Book.Instance.StartCoroutine(SaveCheckpointOnNextFrame());
                        }

                        BookstandFsm.Instance.OnEvent((s) => s.OnFocusChange(BookstandFsm.FocusType.ScrollModal));
                        app.CurrentGame.SetNextStoryId(endOutcome.nextStory);
                        Scroll.Instance.ShowContent(ScrollPageType.EndChapter, inputData, OnEndChapterPageExit);

                        break;
                    }
                case StorySchema.EndScope.Death:
                    {
                        Book.Instance.OnBookDeath();
                        break;
                    }
                default:
                    // Any other scope throws before the viewed flag is set, so the next click
                    // still counts as the first.
                    throw new Exception(string.Format("Unsupported end scope: {0}", endOutcome.scope.ToString()));
            }

            // Manage CharacterProgressionViewed
            LWApplication.GetInstance().CurrentGame.CharacterProgressionViewed = true;
        }

        private void OnEndChapterPageExit(object outputData)
        {
            // disable all colliders while moving to the next page
            foreach(Collider c in GetComponentsInChildren<Collider>())
            {
                c.enabled = false;
            }

            Book.Instance.OnEndChapterPageExit(endOutcome);
        }

        IEnumerator SaveCheckpointOnNextFrame()
        {
            BookGuiManager.Instance.SetBusyIcon(true);
            // Yielding null lets the busy icon show for one frame before the save runs; it is
            // cleared once SaveCheckpoint returns.
            yield return null;
            LWApplication.GetInstance().CurrentGame.SaveCheckpoint();
            BookGuiManager.Instance.SetBusyIcon(false);
        }
    }
