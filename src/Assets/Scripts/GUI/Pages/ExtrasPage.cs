/*
 * Drives a scroll page that switches between sub-screens: main menu, codex, codex category, codex
 * entry, biography, credits and movie gallery. Awake finds or instantiates each screen under
 * SubContentRoot and hides it. InitializePage then wires the menu and category buttons and shows
 * the main menu. Each navigation handler fills its target screen and starts the
 * SetDisplayedContent coroutine, which animates the old screen out and the new one in. The handler
 * then points the shared back button at the level above, giving the chain entry → category → codex
 * → main menu. customBackHandler records whether an Android back handler is pushed, so
 * EnableBackButton pushes it once and DisableBackButton or FinalizePage pops it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class ExtrasPage : ScrollPage
{
    /// <summary>
    /// Awake assigns most of these from named children of SubContentRoot or from prefab instances,
    /// replacing any inspector value.
    /// </summary>
    public GameObject mainContent;
    public GameObject creditsContent;
    public GameObject soltanexContentLikeCodex;
    public GameObject codexContent;
    public GameObject codexCategoryContent;
    public GameObject codexEntryContent;
    public GameObject mainGalleryContent;
    public GameObject artworksGalleryContent;
    public GameObject artworkGroupContent;
    public GameObject modelsGalleryContent;
    public GameObject environmentsGalleryContent;
    public GameObject movieGalleryContent;

    /// <summary>
    /// List inside the credits screen; ConfigureCreditsPage rebuilds it and Update polls its scroll
    /// position.
    /// </summary>
    private ShopItemList creditsList;
    /// <summary>
    /// True from Awake until the credits have been scrolled to the end once, so the achievement
    /// update runs a single time per page instance.
    /// </summary>
    private bool checkCreditsAchievement = false;
    /// <summary>
    /// Set by a tap during a transition through OnAnimationSkipped; it makes SetDisplayedContent
    /// finish the running animations at once, and it is cleared after each transition.
    /// </summary>
    private bool skipContentAnimation = false;
    /// <summary>
    /// The sub-screen currently active; SetDisplayedContent compares against it and hides it before
    /// showing the next one.
    /// </summary>
    private GameObject displayedContent = null;
    private BookGuiButton backButton = null;
    /// <summary>
    /// True while backHandler holds a token pushed on the Android back stack; it keeps
    /// EnableBackButton from pushing twice and tells DisableBackButton and FinalizePage to pop.
    /// </summary>
    private bool customBackHandler = false;
    private AndroidBackManager.Token backHandler;
    /// <summary>
    /// Callback received in InitializePage and invoked with null when focus is lost.
    /// </summary>
    private Action<object> outputDelegate = null;

    public override ScrollPageType GetPageType()
    {
        return ScrollPageType.Extras;
    }

    /// <summary>
    /// Instantiates the prefab under parent with an identity local transform, so it sits at the
    /// parent's origin at unit scale; the name is applied only when one is given.
    /// </summary>
    private GameObject AddContentFromPrefab(GameObject prefab, Transform parent, string name = null)
    {
        GameObject instance = Instantiate(prefab) as GameObject;
        instance.transform.parent = parent;
        instance.transform.localPosition = Vector3.zero;
        instance.transform.localRotation = Quaternion.identity;
        instance.transform.localScale = Vector3.one;
        if (name != null) {
            instance.name = name;
        }
        return instance;
    }

    /// <summary>
    /// Shows the shared back button and binds its click to onClickAction, replacing the previous
    /// binding, so each screen decides where back leads. The Android back key is routed to the same
    /// button by sending it OnClick, and that handler is pushed only while customBackHandler is
    /// false.
    /// </summary>
    private void EnableBackButton(UIEventListener.VoidDelegate onClickAction)
    {
        if (!customBackHandler) {
            backHandler = AndroidBackManager.PushHandler(delegate {
                backButton.SendMessage("OnClick");
            });
            customBackHandler = true;
        }
        backButton.Enable();
        backButton.OnButtonClicked = delegate(GameObject g) {
            onClickAction(g);
        };
        // Restarts the first TweenAlpha under the button from sample 0, so the button animates
        // again each time it is enabled.
        TweenAlpha anim = backButton.GetAllComponentsInChildren<TweenAlpha>()[0];
        anim.Reset ();
        anim.Sample(0.0f, false);
        anim.Play(false);
    }
    
    /// <summary>
    /// Hides the back button, removes its click action and pops the Android back handler if one is
    /// pushed.
    /// </summary>
    private void DisableBackButton()
    {
        if (customBackHandler) {
            backHandler.Pop();
            customBackHandler = false;
        }
        backButton.OnButtonClicked = null;
        backButton.Disable();

        // Stops the alpha tween at its start sample and disables it, then forces the sprite back
        // to full alpha, with MarkAsChanged, so the next EnableBackButton starts from a known
        // state.
        TweenAlpha anim = backButton.GetAllComponentsInChildren<TweenAlpha>()[0];
        anim.Reset ();
        anim.Sample(0.0f, true);
        anim.enabled = false;

        UISprite buttonSprite = backButton.GetComponentInChildren<UISprite>();
        buttonSprite.alpha = 1.0f;
        buttonSprite.MarkAsChanged();
    }
    
    /// <summary>
    /// The 'new' modifier hides the base Awake, so the base version is called explicitly first.
    /// </summary>
    protected new void Awake()
    {
        base.Awake();

        displayedContent = null;

        backButton = base.transform.
            FindChild("ContentRoot/GearsRoot/SideButtonsParent/RotationRoot/BackButton").
            GetComponent<BookGuiButton>();
        // The back button starts hidden, since the main menu is the top level.
        DisableBackButton();
        
        // Each scene-authored screen must exist at these child paths under SubContentRoot; each
        // one is hidden right after lookup.
        Transform subcontentRoot = base.transform.FindChild("ContentRoot/SubContentRoot");

        mainContent = subcontentRoot.transform.
            FindChild("ExtrasMainMenu").gameObject;
        mainContent.SetActive(false);

        soltanexContentLikeCodex = subcontentRoot.transform.
            FindChild("JoeSoltanexBiographyLikeCodex").gameObject;
        soltanexContentLikeCodex.SetActive(false);

        creditsContent = subcontentRoot.transform.FindChild("CreditsPage").gameObject;
        creditsList = creditsContent.GetComponentInChildren<ShopItemList> ();
        creditsContent.SetActive(false);

        mainGalleryContent = subcontentRoot.transform.
            FindChild("GalleryPage").gameObject;
        mainGalleryContent.SetActive(false);

        // The codex screens and the movie gallery are instantiated from prefabs into
        // SubContentRoot rather than found in the scene.
        codexContent = AddContentFromPrefab(BookResourceManager.GetCodexMainPagePrefab(), subcontentRoot);
        codexCategoryContent = AddContentFromPrefab(BookResourceManager.GetCodexCategoryPagePrefab(), subcontentRoot);
        codexEntryContent = AddContentFromPrefab(BookResourceManager.GetCodexEntryPagePrefab(), subcontentRoot);
        
        movieGalleryContent = AddContentFromPrefab(BookResourceManager.GetMovieGalleryPagePrefab(), subcontentRoot);

        // Initialize those that need initialization (codex)
        codexContent.SetActive(false);

        // Each list is initialised while its screen is active, because GetComponentInChildren
        // skips inactive objects; the screen is hidden again straight after.
        codexCategoryContent.SetActive(true);
        ShopItemList entryButtons = codexCategoryContent.GetComponentInChildren<ShopItemList>();
        entryButtons.Init();
        codexCategoryContent.SetActive(false);

        codexEntryContent.SetActive(true);
        entryButtons = codexEntryContent.GetComponentInChildren<ShopItemList>();
        entryButtons.Init();
        codexEntryContent.SetActive(false);

        // Activating once and then deactivating gives the gallery's components their Awake call
        // before the first visit.
        movieGalleryContent.SetActive(true);
        movieGalleryContent.SetActive(false);

        // Arms the one-time credits achievement check in Update.
        checkCreditsAchievement = true;
    }

    /// <summary>
    /// Hides the base Update under the same name; it calls the base version and then checks the
    /// credits scroll.
    /// </summary>
    private void Update()
    {
        base.Update();
        // Fires only while the credits screen is active and its slider is at or past 0.99, that
        // is, scrolled to the end; the flag then drops so the update is sent once.
        if (checkCreditsAchievement && this.creditsContent.activeSelf && this.creditsList.GetSliderPosition() >= 0.99f) {
            Achievements.UpdateAchievement("com.melvifen.lonewolf.achievement.011", false);
            checkCreditsAchievement = false;
        }
    }

    /// <summary>
    /// Runs when the page opens: wires the main-menu and codex-category buttons to their handlers
    /// and shows the main menu.
    /// </summary>
    public override void InitializePage(object inputData, Action<object> outputDelegate)
    {
        this.outputDelegate = outputDelegate;

        // Clearing the flag first makes DisableBackButton skip the Pop, so only the button state
        // is reset here.
        customBackHandler = false;
        DisableBackButton();

        GameObject optionButton = mainContent.transform.
            FindChild("OptionsRoot/CodexButton").gameObject;
        UIEventListener listener = UIEventListener.Get(optionButton);
        listener.onClick = OnCodexButtonClicked;
        
        optionButton = mainContent.transform.
            FindChild("OptionsRoot/CreditsButton").gameObject;
        listener = UIEventListener.Get(optionButton);
        listener.onClick = OnCreditsButtonClicked;

        optionButton = mainContent.transform.
            FindChild("OptionsRoot/SoltanexButton").gameObject;
        listener = UIEventListener.Get(optionButton);
        listener.onClick = OnSoltanexButtonClicked;

        optionButton = mainContent.transform.
            FindChild("OptionsRoot/MoviesButton").gameObject;
        listener = UIEventListener.Get(optionButton);
        listener.onClick = OnMovieButtonClicked;

        // The gallery button is hidden, so the gallery screens cannot be reached from this menu.
        optionButton = mainContent.transform.
            FindChild("OptionsRoot/GalleryButton").gameObject;
        optionButton.SetActive(false);

        mainContent.SetActive(true);
        // Set directly instead of through SetDisplayedContent, so the main menu appears without
        // its intro animation.
        displayedContent = mainContent;

        // Codex categories actions
        Transform categoryButtonsParent =
            codexContent.transform.FindChild("CategoriesRoot");

        // Each category button maps to one CodexCategory handler; that handler later reuses the
        // button's label text as the category screen title.
        GameObject categoryButton =
            categoryButtonsParent.FindChild("CategoryNotablePeople").gameObject;
        listener = UIEventListener.Get(categoryButton);
        listener.onClick = OnCategoryNotablePeopleClicked;

        categoryButton =
            categoryButtonsParent.FindChild("CategoryMonstersAndCreatures").gameObject;
        listener = UIEventListener.Get(categoryButton);
        listener.onClick = OnCategoryMonstersAndCreaturesClicked;

        categoryButton =
            categoryButtonsParent.FindChild("CategoryGeography").gameObject;
        listener = UIEventListener.Get(categoryButton);
        listener.onClick = OnCategoryGeographyClicked;

        categoryButton =
            categoryButtonsParent.FindChild("CategoryHistoryAndCulture").gameObject;
        listener = UIEventListener.Get(categoryButton);
        listener.onClick = OnCategoryHistoryAndCultureClicked;

        // Starts the analytics timed event that FocusLost or FinalizePage ends.
        Flurry.BeginTimedEvent("PAGE_EXTRAS");
    }

    /// <summary>
    /// Restarts the timed event that FocusLost ended.
    /// </summary>
    public override void FocusGained()
    {
        Flurry.BeginTimedEvent("PAGE_EXTRAS");
    }

    /// <summary>
    /// Ends the timed event, reports null to the caller's delegate and restores the scroll's
    /// previous content.
    /// </summary>
    public override void FocusLost()
    {
        Flurry.EndTimedEvent("PAGE_EXTRAS");
        if (outputDelegate != null) {
            outputDelegate(null);
        }

        // Restore the scroll page
        Scroll.Instance.RestorePreviousContent();
    }

    /// <summary>
    /// Tear-down: pops any back handler, hides the last screen and ends the timed event.
    /// </summary>
    public override void FinalizePage()
    {
        if (customBackHandler) {
            backHandler.Pop();
            customBackHandler = false;
        }

        // Force unload the last displayed content when exiting
        if (displayedContent != null) {
            displayedContent.SetActive(false);
            displayedContent = null;
        }

        Flurry.EndTimedEvent("PAGE_EXTRAS");
    }

    /// <summary>
    /// The menu handlers share one pattern: clear the pressed button's selected state, fill the
    /// target screen, start the transition and point back at the main menu.
    /// </summary>
    private void OnCodexButtonClicked(GameObject sender)
    {
        OptionButton optionButton = sender.GetComponent<OptionButton>();
        optionButton.ForceSelected(false);

        StartCoroutine(SetDisplayedContent(codexContent));
        EnableBackButton(OnBackToMainPagePressed);
    }

    private void OnSoltanexButtonClicked(GameObject sender)
    {
        OptionButton optionButton = sender.GetComponent<OptionButton>();
        optionButton.ForceSelected(false);

        LWApplication app = LWApplication.GetInstance();

        // The current codex's biography text is laid out with the same paging that codex entries
        // use.
        CodexSchema.Codex codexData = app.CurrentCodex;
        ConfigureSoltanexPageLikeCodex(codexData.biography);

        StartCoroutine(SetDisplayedContent(soltanexContentLikeCodex));
        EnableBackButton(OnBackToMainPagePressed);
    }

    private void OnCreditsButtonClicked(GameObject sender)
    {
        OptionButton optionButton = sender.GetComponent<OptionButton>();
        optionButton.ForceSelected(false);

        // The credits list is rebuilt on every visit.
        ConfigureCreditsPage();
        StartCoroutine(SetDisplayedContent(creditsContent));
        EnableBackButton(OnBackToMainPagePressed);
    }

    private void OnMovieButtonClicked(GameObject sender)
    {
        OptionButton optionButton = sender.GetComponent<OptionButton>();
        optionButton.ForceSelected(false);
        
        ConfigureMoviesPage();
        StartCoroutine(SetDisplayedContent(movieGalleryContent));
        EnableBackButton(OnBackToMainPagePressed);
    }

    /// <summary>
    /// Returns to the main menu and hides the back button, since there is no level above it.
    /// </summary>
    private void OnBackToMainPagePressed(GameObject sender)
    {
        StartCoroutine(SetDisplayedContent(mainContent));
        DisableBackButton();
    }

    /// <summary>
    /// Plays the movie stored on the pressed button: the music fades out over 0.4 seconds, then the
    /// movie plays full screen, and the menu music resumes when it ends.
    /// </summary>
    private void OnMovieEntryButtonButtonClicked(GameObject sender)
    {
        OptionButton optionButton = sender.GetComponent<OptionButton>();
        optionButton.ForceSelected(false);

        ExtrasMovieEntryButton movieButton = sender.GetComponentInChildren<ExtrasMovieEntryButton>();

        AudioManager.instance.StopMusic(.4f, delegate {
            BookGuiManager.Instance.PlayMovieFullscreen(movieButton.MovieName, delegate {
                AudioManager.instance.PlayBookMusic(AudioManager.BookMusic.Menu);
            });
        });
    }

    /// <summary>
    /// From an entry, back returns to the category screen, whose list was left as built, and
    /// rebinds back to go to the codex main screen.
    /// </summary>
    private void OnEntryBackButtonPressed(GameObject sender)
    {
        StartCoroutine(SetDisplayedContent(codexCategoryContent));
        EnableBackButton(OnCategoryBackButtonPressed);
    }

    /// <summary>
    /// Rebuilds the entry screen for one codex entry: logs it, clears the old list items, sets the
    /// title and image, then pages the description text into the list.
    /// </summary>
    private void ConfigureCodexEntryPage(CodexSchema.CodexEntry entry)
    {
        Flurry.LogEvent("CODEX_ENTRY", "@entry", entry.key,
            "context", "extras");

        // The screen is active while the list, title and image are located, since
        // GetComponentInChildren skips inactive objects; it is hidden again before the list is
        // refilled.
        codexEntryContent.SetActive(true);
        ShopItemList entryContentList = codexEntryContent.GetComponentInChildren<ShopItemList> ();

        // Removed items are deactivated before Destroy so they vanish at once, as Unity defers
        // Destroy to the end of the frame.
        Transform[] removedItems = entryContentList.RemoveAll();
        foreach (Transform item in removedItems) {
            GameObject gameObject = item.gameObject;
            gameObject.SetActive(false);
            Destroy(gameObject);
        }
    
        UniTextBox titleTextBox = codexEntryContent.transform.
            FindChild("TitleRoot/EntryTitle").GetComponent<UniTextBox>();
        titleTextBox.text = entry.title;
        titleTextBox.FormatText();
    
        UISprite entryImage = codexEntryContent.transform.
            FindChild("ImageRoot/ImageScale/CodexMainImage").GetComponent<UISprite>();
        UIAtlas entryImageAtlas = entryImage.atlas;
        // Falls back to the "codex" sprite when the entry has no image name or the atlas lacks
        // that sprite.
        if (!string.IsNullOrEmpty(entry.image) && entryImageAtlas.GetSprite(entry.image) != null) {
            entryImage.spriteName = entry.image;
        } else {
            entryImage.spriteName = "codex";
        }
        
        codexEntryContent.SetActive(false);
        
        GameObject entryDescrierionPrefab =
            Resources.Load("Book/Prefabs/PageElements/CodexEntryDescription") as GameObject;
        Transform descriptionRoot =
            (Instantiate(entryDescrierionPrefab) as GameObject).transform;

        // The summed height of all text rows becomes the list's element spacing before the
        // description and the empty End object are added.
        float textBoxSpacing = FillText (
            descriptionRoot,
            entry.description);
        entryContentList.elementSpacing = textBoxSpacing;

        // Init runs after the spacing is set and before any Add.
        entryContentList.Init();
        entryContentList.Add(descriptionRoot);

        GameObject emptyEndObject = new GameObject("End");
        entryContentList.Add(emptyEndObject.transform);
    }

    /// <summary>
    /// Splits fullText into rows of at most 20 lines each, cloned from the root's "Text" child and
    /// stacked downward, and returns their summed height. TruncateToLines returns the character
    /// offset where the cut text resumes, or a non-positive value when all of it fits. Example: 45
    /// lines of text give three rows of 20, 20 and 5 lines. The second row sits ceil(height of 20
    /// rows) below the first, and the third sits that far below the second.
    /// </summary>
    private float FillText(Transform entryDescriptionRoot, string fullText){
        GameObject textRowPrefab = entryDescriptionRoot.FindChild("Text").gameObject;
        string descriptionText = fullText;
        UniTextBox prevTextRow = null;
        float textHeight = 0.0f;
        // Null or empty text creates no rows and returns 0.
        while (!string.IsNullOrEmpty(descriptionText)) {
            GameObject textRowInstance = (GameObject)Instantiate(textRowPrefab);
            textRowInstance.transform.parent = entryDescriptionRoot;
            // Each clone copies the template's local transform, so the first row sits where the
            // template did.
            textRowInstance.transform.localPosition = textRowPrefab.transform.localPosition;
            textRowInstance.transform.localRotation = textRowPrefab.transform.localRotation;
            textRowInstance.transform.localScale = textRowPrefab.transform.localScale;
            UniTextBox textRow = textRowInstance.GetComponent<UniTextBox>();
            textRow.text = descriptionText;
            textRow.FormatText();
            int remainingTextOffset = textRow.TruncateToLines(20);
            if (remainingTextOffset > 0) {
                descriptionText = descriptionText.Substring(remainingTextOffset);
            } else {
                descriptionText = null;
            }
            if (prevTextRow != null) {
                Vector3 pos = prevTextRow.transform.localPosition;
                pos.y -= Mathf.Ceil(prevTextRow.GetHeightWithRows(20));
                textRow.transform.localPosition = pos;
            }
            textHeight += textRow.GetHeight ();
            prevTextRow = textRow;
        }
        // The template row stays as a hidden child; only the clones show.
        textRowPrefab.SetActive(false);
        return textHeight;
    }

    /// <summary>
    /// From a category, back goes to the codex main screen and rebinds back to the main menu.
    /// </summary>
    private void OnCategoryBackButtonPressed(GameObject sender)
    {
        StartCoroutine(SetDisplayedContent(codexContent));
        EnableBackButton(OnBackToMainPagePressed);
    }

    /// <summary>
    /// Opens the entry stored on the pressed button; only unlocked buttons get this handler.
    /// </summary>
    private void OnEntryButtonClicked(GameObject sender)
    {
        OptionButton optionButton = sender.GetComponent<OptionButton>();
        optionButton.ForceSelected(false);

        CodexEntryButton entryButton = sender.GetComponent<CodexEntryButton>();
        ConfigureCodexEntryPage(entryButton.Entry);
        StartCoroutine(SetDisplayedContent(codexEntryContent));
        EnableBackButton(OnEntryBackButtonPressed);
    }

    /// <summary>
    /// Rebuilds the category list: clears the old items and sets the title. It then adds one button
    /// per entry of the category, in the order GetEntriesByCategory returns, with a separator
    /// before each change of act.
    /// </summary>
    private void ConfigureCodexCategoryPage(CodexSchema.CodexCategory category,
        string categoryTitle)
    {
        codexCategoryContent.SetActive(true);
        ShopItemList entriesList = codexCategoryContent.GetComponentInChildren<ShopItemList> ();

        Transform[] removedItems = entriesList.RemoveAll();
        foreach (Transform item in removedItems) {
            GameObject gameObject = item.gameObject;
            gameObject.SetActive(false);
            Destroy(gameObject);
        }

        UniTextBox titleTextBox = codexCategoryContent.transform.
            FindChild("ObjectiveRoot/CategoryTitle").GetComponent<UniTextBox>();
        titleTextBox.text = categoryTitle;
        titleTextBox.FormatText();

        codexCategoryContent.SetActive(false);
        
        GameObject entryPrefab = 
            Resources.Load("Book/Prefabs/PageElements/CodexEntryButton") as GameObject;
        GameObject separatorPrefab = 
            Resources.Load("Book/Prefabs/PageElements/CodexEntrySeparator") as GameObject;

        LWApplication app = LWApplication.GetInstance();

        CodexSchema.Codex codexData = app.CurrentCodex;
        List<CodexSchema.CodexEntry> entries =
            codexData.GetEntriesByCategory(category);
        
        // Debug builds can unlock every entry through a settings flag; in other builds this is
        // always false.
        bool unlockEverything = Debug.isDebugBuild &&
            LWApplication.GetInstance().Settings.GetBool(
            "Book/Debug/Codex/UnlockEveryEntry", false);
        
        // currentAct starts at 1, so no separator precedes leading act-1 entries. Example: acts 1,
        // 1, 2, 2, 3 give separators before the first act-2 and the first act-3 entry, while a
        // list starting with act 2 opens with a separator.
        int currentAct = 1;
        foreach (CodexSchema.CodexEntry entry in entries) {
            if (entry.act != currentAct) {
                currentAct = entry.act;
                Transform separator = 
                    (Instantiate(separatorPrefab) as GameObject).transform;
                entriesList.Add(separator);
            }
            
            Transform entryTransform =
                (Instantiate(entryPrefab) as GameObject).transform;
            OptionButton optionButton = entryTransform.GetComponent<OptionButton>();
            // groupParent is this page's own GameObject.
            optionButton.groupParent = gameObject;
            GameObject buttonGameObject = entryTransform.gameObject;
            UIEventListener buttonListener = UIEventListener.Get(buttonGameObject);

            CodexEntryButton button = entryTransform.GetComponent<CodexEntryButton> ();
            // An entry is clickable when it is unlocked in progress, marked startsUnlocked, or the
            // debug unlock is on; otherwise its button gets a null Entry and no click handler.
            if (app.HasUnlockedCodexEntry(entry.key) ||
                entry.startsUnlocked ||
                unlockEverything) {
                button.Entry = entry;
                buttonListener.onClick = OnEntryButtonClicked;
            } else {
                button.Entry = null;
            }
            
            entriesList.AddWithUniTextBoxAdjust(entryTransform);
        }
    }

    /// <summary>
    /// The category handlers differ only in the CodexCategory passed; the pressed button's label
    /// becomes the screen title, and back leads to the codex main screen.
    /// </summary>
    private void OnCategoryNotablePeopleClicked(GameObject sender)
    {
        OptionButton optionButton = sender.GetComponent<OptionButton>();
        optionButton.ForceSelected(false);
        
        ConfigureCodexCategoryPage(CodexSchema.CodexCategory.NotablePeople,
            sender.GetComponentInChildren<UniTextBox>().text);
        StartCoroutine(SetDisplayedContent(codexCategoryContent));
        EnableBackButton(OnCategoryBackButtonPressed);
    }
    
    private void OnCategoryMonstersAndCreaturesClicked(GameObject sender)
    {
        OptionButton optionButton = sender.GetComponent<OptionButton>();
        optionButton.ForceSelected(false);
        
        ConfigureCodexCategoryPage(CodexSchema.CodexCategory.MonstersAndCreatures,
            sender.GetComponentInChildren<UniTextBox>().text);
        StartCoroutine(SetDisplayedContent(codexCategoryContent));
        EnableBackButton(OnCategoryBackButtonPressed);
    }
    
    private void OnCategoryGeographyClicked(GameObject sender)
    {
        OptionButton optionButton = sender.GetComponent<OptionButton>();
        optionButton.ForceSelected(false);
        
        ConfigureCodexCategoryPage(CodexSchema.CodexCategory.Geography,
            sender.GetComponentInChildren<UniTextBox>().text);
        StartCoroutine(SetDisplayedContent(codexCategoryContent));
        EnableBackButton(OnCategoryBackButtonPressed);
    }
    
    private void OnCategoryHistoryAndCultureClicked(GameObject sender)
    {
        OptionButton optionButton = sender.GetComponent<OptionButton>();
        optionButton.ForceSelected(false);
        
        ConfigureCodexCategoryPage(CodexSchema.CodexCategory.HistoryAndCulture,
            sender.GetComponentInChildren<UniTextBox>().text);
        StartCoroutine(SetDisplayedContent(codexCategoryContent));
        EnableBackButton(OnCategoryBackButtonPressed);
    }

    /// <summary>
    /// Same layout as ConfigureCodexEntryPage but without a title or image: FillText pages the
    /// biography into a fresh description, followed by an End object.
    /// </summary>
    private void ConfigureSoltanexPageLikeCodex(string bio)
    {
        soltanexContentLikeCodex.SetActive(true);
        ShopItemList entryContentList = soltanexContentLikeCodex.GetComponentInChildren<ShopItemList> ();

        Transform[] removedItems = entryContentList.RemoveAll();
        foreach (Transform item in removedItems) {
            GameObject gameObject = item.gameObject;
            gameObject.SetActive(false);
            Destroy(gameObject);
        }
        
        soltanexContentLikeCodex.SetActive(false);

        GameObject entryDescrierionPrefab =
            Resources.Load("Book/Prefabs/PageElements/CodexEntryDescription") as GameObject;
        Transform descriptionRoot = 
            (Instantiate(entryDescrierionPrefab) as GameObject).transform;
        
        float textBoxSpacing = FillText (
            descriptionRoot,
            bio);
        entryContentList.elementSpacing = textBoxSpacing;

        entryContentList.Init();
        entryContentList.Add(descriptionRoot);
        
        GameObject emptyEndObject = new GameObject("End");
        entryContentList.Add(emptyEndObject.transform);
    }

    /// <summary>
    /// Replaces the credits list content with a fresh instance of the credits prefab plus an empty
    /// End object.
    /// </summary>
    private void ConfigureCreditsPage()
    {
        creditsContent.SetActive(true);

        Transform[] removedItems = this.creditsList.RemoveAll();
        foreach (Transform item in removedItems) {
            var x = item.gameObject;
            x.SetActive(false);
            Destroy(x);
        }

        creditsContent.SetActive(false);

        GameObject prefab = BookResourceManager.GetCreditsContentPrefab();
        Transform creditsTransform = (Instantiate(prefab) as GameObject).transform;

        // The spacing is the distance from the prefab's origin to its CreditsEndLocator child with
        // the sign dropped; for example, a locator at y = -3200 gives a spacing of 3200.
        float creditsSpacing = Mathf.Abs(
            creditsTransform.FindChild("CreditsEndLocator").localPosition.y);
        creditsList.elementSpacing = creditsSpacing;

        creditsList.Init();
        creditsList.Add(creditsTransform);

        GameObject emptyEndObject = new GameObject("End");
        creditsList.Add(emptyEndObject.transform);
    }

    /// <summary>
    /// The activate and deactivate pair runs any pending Awake calls on the gallery before its five
    /// fixed buttons are filled.
    /// </summary>
    private void ConfigureMoviesPage()
    {
        movieGalleryContent.SetActive(true);
        movieGalleryContent.SetActive(false);

        // Titles are localized with English fallbacks; the third argument names the movie that
        // plays on click.
        ConfigureMovieButton("Movie1", GUILocalization.Instance.Localize("EXTRAS_MOVIE_01_TITLE", "Prologue"), "mv_intro");
        ConfigureMovieButton("Movie2", GUILocalization.Instance.Localize("EXTRAS_MOVIE_02_TITLE", "Interlude (Act 1-2)"), "mv_outro_act_01");
        ConfigureMovieButton("Movie3", GUILocalization.Instance.Localize("EXTRAS_MOVIE_03_TITLE", "Interlude (Act 2-3)"), "mv_outro_act_02");
        ConfigureMovieButton("Movie4", GUILocalization.Instance.Localize("EXTRAS_MOVIE_04_TITLE", "Interlude (Act 3-4)"), "mv_outro_act_03");
        ConfigureMovieButton("Movie5", GUILocalization.Instance.Localize("EXTRAS_MOVIE_05_TITLE", "Epilogue"), "mv_outro_act_04");
    }

    /// <summary>
    /// Adds one movie button to a list. An unseen movie, unless the debug unlock is on, is added as
    /// a blank entry by calling again with a null name and movie; that call skips the check and
    /// adds a button with no click handler.
    /// </summary>
    private void AddMovieButton(ShopItemList itemList, GameObject itemPrefab, string displayedName, string movieName)
    {
        if (movieName != null) {
            Registry settings = LWApplication.GetInstance().Settings;
            bool unlockEverything = Debug.isDebugBuild &&
                settings.GetBool("Book/Debug/Extras/UnlockEveryMovie", false);
            Registry userPrefs = LWApplication.GetInstance().UserPrefs;
            if (!userPrefs.GetBool(string.Format("SeenMovie/{0}", movieName), false) &&
                !unlockEverything) {
                // This movie has not been seen yet
                AddMovieButton(itemList, itemPrefab, null, null);
                return;
            }
        }

        Transform itemTransform = (Instantiate(itemPrefab) as GameObject).transform;
        itemList.Add(itemTransform);
        
        OptionButton optionButton = itemTransform.GetComponent<OptionButton>();
        optionButton.groupParent = gameObject;
        GameObject itemGameObject = itemTransform.gameObject;
        UIEventListener itemListener = UIEventListener.Get(itemGameObject);

        ExtrasMovieEntryButton buttonData = itemTransform.GetComponent<ExtrasMovieEntryButton>();
        buttonData.displayedName = displayedName;
        buttonData.MovieName = movieName;

        if (!string.IsNullOrEmpty(movieName)) {
            itemListener.onClick = OnMovieEntryButtonButtonClicked;
        }
    }

    /// <summary>
    /// Fills an existing gallery button, found by name under ButtonsRoot. A movie counts as seen
    /// when the user prefs hold SeenMovie/&lt;movieName&gt; as true; otherwise the call repeats
    /// with nulls, and a null movie skips the check, so the recursion is one level deep.
    /// </summary>
    private void ConfigureMovieButton(string buttonName, string displayedName, string movieName)
    {
        if (movieName != null) {
            Registry settings = LWApplication.GetInstance().Settings;
            bool unlockEverything = Debug.isDebugBuild &&
                settings.GetBool("Book/Debug/Extras/UnlockEveryMovie", false);
            Registry userPrefs = LWApplication.GetInstance().UserPrefs;
            if (!userPrefs.GetBool(string.Format("SeenMovie/{0}", movieName), false) &&
                !unlockEverything) {
                // This movie has not been seen yet
                ConfigureMovieButton(buttonName, null, null);
                return;
            }
        }
        
        Transform itemTransform = movieGalleryContent.transform.FindChild(string.Format("ButtonsRoot/{0}", buttonName));
        
        OptionButton optionButton = itemTransform.GetComponent<OptionButton>();
        optionButton.groupParent = movieGalleryContent;
        GameObject itemGameObject = itemTransform.gameObject;
        UIEventListener itemListener = UIEventListener.Get(itemGameObject);
        
        ExtrasMovieEntryButton buttonData = itemTransform.GetComponent<ExtrasMovieEntryButton>();
        buttonData.displayedName = displayedName;
        buttonData.MovieName = movieName;
        
        // Locked buttons get their collider turned off so they take no clicks.
        if (!string.IsNullOrEmpty(movieName)) {
            itemListener.collider.enabled = true;
            itemListener.onClick = OnMovieEntryButtonButtonClicked;
        } else {
            itemListener.collider.enabled = false;
        }
    }

    /// <summary>
    /// Coroutine that swaps the active screen, and does nothing when newContent is already shown.
    /// When animating, a full-page input bypass is on for the duration, so any tap calls
    /// OnAnimationSkipped. Both loops then finish their animation immediately instead of yielding.
    /// </summary>
    private IEnumerator SetDisplayedContent(GameObject newContent)
    {
        if (newContent != this.displayedContent) {
            // Animate the current content out
            if (skipContentAnimation) {
                if (this.displayedContent != null) {
                    this.displayedContent.SetActive(false);
                }
                this.displayedContent = newContent;
                this.displayedContent.SetActive(true);
            } else {
                PageInputBypass.Instance.Enable();
                PageInputBypass.Instance.OnClickEventHandler += OnAnimationSkipped;

                ContentAnimationPlayer anim;
                if (this.displayedContent != null) {
                    anim = new ContentAnimationPlayer(this.displayedContent, "Exit");
                    // While skipping, SkipAnimation is called without yielding until the player
                    // reports that it has finished.
                    while (!anim.HasFinished()) {
                        if (skipContentAnimation) {
                            anim.SkipAnimation();
                        } else {
                            yield return null;
                        }
                    }
                    this.displayedContent.SetActive(false);
                }

                // Set and animate new content in
                this.displayedContent = newContent;
                this.displayedContent.SetActive(true);

                // The Exit animation is run to its end instantly on the new screen, so Intro
                // starts from the pose Exit leaves.
                anim = new ContentAnimationPlayer(this.displayedContent, "Exit");
                anim.SkipAnimation();

                anim = new ContentAnimationPlayer(this.displayedContent, "Intro");
                while (!anim.HasFinished()) {
                    if (skipContentAnimation) {
                        anim.SkipAnimation();
                    } else {
                        yield return null;
                    }
                }

                // Unhooks the skip handler so later taps do not affect the next transition.
                PageInputBypass.Instance.Disable();
                PageInputBypass.Instance.OnClickEventHandler -= OnAnimationSkipped;
            }
            // Reset so the next transition animates normally.
            skipContentAnimation = false;
        }
    }

    /// <summary>
    /// Invoked by the input bypass click during a transition.
    /// </summary>
    private void OnAnimationSkipped()
    {
        this.skipContentAnimation = true;
    }
}
