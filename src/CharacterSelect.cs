/*
 * Runs the character selection carousel and stores the chosen character, the unlock flags and the
 * randomise setting. Awake fills the character list from the Characters resources, and Load
 * rebuilds bUnlockedCharacters from one underscore-separated save string that Save writes.
 * DisplayCharacterOptions schedules CreateCharacterListing through delayed Invoke calls, which
 * fill lstDisplayedCharacters with a window of avatars around iSelectedCharacterPointer. While a
 * touch is active, Update drags the row, moves the pointer one step per frame and spawns or
 * destroys avatars at the edges; when the touch is released it snaps them to 10-unit spacing.
 * SelectCharacterOption commits the pointer, saves, respawns the player avatar and calls
 * ClearDisplayedOptions to tear the carousel down.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class CharacterSelect : Persistent
{
    /// <summary>
    /// Set in Awake, so it refers to the last CharacterSelect that woke.
    /// </summary>
    internal static CharacterSelect instance;


    /// <summary>
    /// Asset for the committed choice. Load resolves it by name, while every other setter indexes
    /// objAvailableCharacters with iSelectedCharacter.
    /// </summary>
    internal Character selectedCharacter
    {
        get; private set;
    }

    [SerializeField] private CharacterSkinSelect skinSelect;

    /// <summary>
    /// Scratch list, rebuilt on each randomised spawn, holding the indices of the characters the
    /// player may use.
    /// </summary>
    private List<int> lstRandomCharOptions = new List<int>();

    private bool bCanEscape = false;
    /// <summary>
    /// Gates all of Update. DisplayCharacterOptions sets it and ClearDisplayedOptions clears it.
    /// </summary>
    private bool bAllowUpdates = false;
    /// <summary>
    /// False from the start of a touch until Update has snapped the row once after the touch ends.
    /// </summary>
    private bool bOptionsAreSnapped = true;

    public GameObject gObjPreventEscape;
    private bool bRandomiseChar = false;
    /// <summary>
    /// The randomise setting as last committed by SelectCharacterOption or Load.
    /// ClearDisplayedOptions reverts bRandomiseChar to this value, so a toggle change is discarded
    /// unless a selection is made.
    /// </summary>
    private bool bLastRandomiseChar = false;
    public Toggle toggleRandomiseChar;
    private SlideCarousel attachedSlideCarousel;
    private bool bTouchActive = false;
    private float fCarouselPosition;
    private int iScreenWidth;
    /// <summary>
    /// Screen width divided by -150, set in OnEnable. Update divides by the screen width again, so
    /// the drag-to-index scale does not depend on screen size.
    /// </summary>
    private float fListWidth;
    private float fLastCarouselRelativePos;
    public Text textSelectionName;
    /// <summary>
    /// Index into objAvailableCharacters of the item centred in the carousel. It becomes
    /// iSelectedCharacter only when a selection is committed.
    /// </summary>
    internal int iSelectedCharacterPointer = 0;
    /// <summary>
    /// Pointer value from the previous Update. When the two differ, Update refreshes the select
    /// button.
    /// </summary>
    private int iPreviousSelectedCharacterPointer;
    /// <summary>
    /// Pointer at the moment the current touch began; Update adds the drag offset to this base.
    /// </summary>
    private int iPreviousCharacterPointer;
    /// <summary>
    /// Next character index to spawn. CreateCharacterListing advances it on every call, even for
    /// indices outside the array.
    /// </summary>
    private int iCharacterListingPointer = 0;
    /// <summary>
    /// Insertion index into lstDisplayedCharacters. Only in-range listings advance it, so the list
    /// holds no gaps.
    /// </summary>
    private int iIterator;
    /// <summary>
    /// Spawned avatars in left-to-right order. As the pointer moves, Update adds at one end and
    /// destroys at the other.
    /// </summary>
    public List<GameObject> lstDisplayedCharacters = new List<GameObject>();
    public Transform transformPlayerParent;
    public Transform transformCharSelectParent;

    /// <summary>
    /// Filled from the Characters resources. bUnlockedCharacters is indexed in step with this
    /// array.
    /// </summary>
    public Character[] objAvailableCharacters = new Character[0];
    public bool[] bUnlockedCharacters = new bool[0];
    [Header("Available Characters")]
    public GameObject gameobjLockedContent;
    [Header("Selected Character")]
    public int iSelectedCharacter = 0;
    public string strSelectedCharacter = string.Empty;

    [SerializeField] private Transform transformUICanvas;
    [SerializeField] private GameObject gameobjCancelButton;
    [SerializeField] private GameObject gameobjSelectButton;
    [SerializeField] private GameObject gameobjLockedSelectButton;

    // The number of Mask/Tile items shown. These values will need tweaking after the addition or subtraction of Mask/Tile items
    [Header ("Number of items displayed")]
    [SerializeField] private int iQuantityOfItemsDisplayed;
    /// <summary>
    /// Position of the centre item in the window, counted from 1: ((N - 1) / 2) + 1 with integer
    /// division, so 7 displayed items give 4 and 6 give 3.
    /// </summary>
    private int iMiddleItem;
    /// <summary>
    /// Number of listings kept on each side of the selected one. It is also the largest value
    /// iDisplayedCharacterFocus takes.
    /// </summary>
    [SerializeField] private int iItemDestroyThreshold;
    /// <summary>
    /// Index in lstDisplayedCharacters of the selected avatar. It is kept at the lesser of the
    /// pointer and iItemDestroyThreshold, because near the start of the array fewer avatars exist
    /// to its left. With a threshold of 3, pointer 1 gives focus 1 and pointer 8 gives 3.
    /// </summary>
    internal static int iDisplayedCharacterFocus = 3;
    /// <summary>
    /// Committed selection recorded by UnlockContentAndSave, so that UsePreviousCharacter can
    /// return to it.
    /// </summary>
    private int iLastChar;

    protected override void Awake ()
    {
        base.Awake ();
        instance = this;

        // Must run before Start, which indexes objAvailableCharacters to spawn the player.
        LoadAvailableCharacters ();

        // Expects a SlideCarousel on the same GameObject; OnEnable subscribes to its touch events.
        attachedSlideCarousel = GetComponent<SlideCarousel> ();
        iMiddleItem = ((iQuantityOfItemsDisplayed - 1) / 2) + 1;
    }

    void Start ()
    {
        // Spawns the player from iSelectedCharacter as it stands at this point.
        InstantiateInitialPlayer ();
    }

    protected override void OnEnable ()
    {
        base.OnEnable ();
        iScreenWidth = Screen.width;
        // Recomputed with the screen width on every enable.
        fListWidth = iScreenWidth / -150f;

        // Touch start records the drag origin and touch end stops dragging. OnDisable removes both
        // handlers, so enabling again does not add duplicates.
        attachedSlideCarousel.TouchStarted += StartTouch;
        attachedSlideCarousel.TouchEnded += ThrowCarousel;
    }

    protected override void OnDisable ()
    {
        base.OnDisable ();

        attachedSlideCarousel.TouchStarted -= StartTouch;
        attachedSlideCarousel.TouchEnded -= ThrowCarousel;
    }

    void Update()
    {
        if (bAllowUpdates)
        {
            // If the user is touching the screen, move the character list
            if (bTouchActive)
            {
                // Drag offset of 2/15 world units per unit of relative position, so 75 units of
                // drag move the row by 10, which is one item spacing.
                transformCharSelectParent.localPosition = new Vector3 ((attachedSlideCarousel.fRelativePosition * 2f) / 15f, 0f, 0f);

                // Cache the current Carousel Position
                fCarouselPosition = attachedSlideCarousel.fRelativePosition * 2f * fListWidth / iScreenWidth;

                // If we have changed Character Selection, replace the right-most Character Listing with a new Character Listing
                int iComparePosition = iPreviousCharacterPointer + Mathf.RoundToInt (fCarouselPosition);
                // The pointer moves at most one step per frame toward iComparePosition. A long
                // drag catches up over several frames, each adding one avatar and removing one.
                if (iComparePosition != iSelectedCharacterPointer)
                {
                    if (iComparePosition < iSelectedCharacterPointer)
                    {
                        // Stops at index 0, so dragging past the start changes nothing.
                        if (iSelectedCharacterPointer - 1 >= 0)
                        {
                            // Decrement the selected listing
                            iSelectedCharacterPointer--;

                            // Index of the avatar entering at the left edge, iItemDestroyThreshold
                            // places before the new selection. Near the start it is negative and
                            // nothing is spawned.
                            iCharacterListingPointer = iSelectedCharacterPointer - iItemDestroyThreshold;

                            // Change the Character display focus if going backward
                            if (iSelectedCharacterPointer < iItemDestroyThreshold)
                            {
                                iDisplayedCharacterFocus = iSelectedCharacterPointer;
                            }
                            else if (iSelectedCharacterPointer >= iItemDestroyThreshold)
                            {
                                iDisplayedCharacterFocus = iItemDestroyThreshold;
                            }

                            #region Instantiate new Character listing
                            if (iCharacterListingPointer >= 0)
                            {
                                // Spawned at the current leftmost avatar's position and shifted 10
                                // units left below, matching the snapped spacing. The list must
                                // not be empty here.
                                GameObject Character = Instantiate (objAvailableCharacters[iCharacterListingPointer].gameobjAvatar, lstDisplayedCharacters[0].transform.position, new Quaternion (), transformUICanvas.GetChild (0));
                                // Applies skinSelect's customisations to the fourth child of child
                                // 0, the same path every spawn in this class uses.
                                skinSelect.LoadCharacterCustomisations (Character.transform.GetChild (0).GetChild (3));

                                // Insert the new Character Listing at the first position
                                lstDisplayedCharacters.Insert(0, Character);
                                Character.transform.GetChild (0).GetComponent<Player_Movement>().DeclareCharSelectOption();

                                // Setup Character position and make them face towards the camera
                                Character.transform.Translate (-10f, 0f, 0f);
                                // Turned 135 degrees about Y, the same rotation every spawned
                                // avatar gets.
                                Character.transform.Rotate (0f, 135f, 0f);

                                // Spawn Lock UI if it is a Locked Character.
                                if (!bUnlockedCharacters[iCharacterListingPointer] && !InAppPurchase.instance.bUnlockEverything)
                                {
                                    // The lock overlay is parented to the avatar, so it moves and
                                    // is destroyed with it. bUnlockEverything overrides every
                                    // individual flag.
                                    Instantiate (gameobjLockedContent, Character.transform.position, Quaternion.identity, Character.transform);
                                }

                                // Play Listing Sound
                                Character.transform.GetChild (0).GetComponent<Player_Movement>().PlayCharacterListingSound();
                            } 
                            #endregion

                            // Remove item from right-side if it is no longer visible
                            if (iSelectedCharacterPointer < (objAvailableCharacters.Length - iMiddleItem))
                            {
                                // Near the end, the right side already holds fewer avatars, so
                                // nothing is dropped. With 10 characters, 7 displayed (iMiddleItem
                                // 4) and a threshold of 3, stepping back from 7 to 6 adds index 3
                                // and keeps index 9. Stepping from 6 to 5 adds index 2 and
                                // destroys index 9.
                                Destroy (lstDisplayedCharacters[lstDisplayedCharacters.Count - 1]);
                                lstDisplayedCharacters.RemoveAt (lstDisplayedCharacters.Count - 1);
                            }

                            // Update name label
                            textSelectionName.text = objAvailableCharacters[iSelectedCharacterPointer].strPresentedName;
                        }
                    }
                    else if (iComparePosition > iSelectedCharacterPointer && iSelectedCharacterPointer < objAvailableCharacters.Length - 1)
                    {
                        // Increment the selected listing
                        iSelectedCharacterPointer++;

                        // Index entering at the right edge. It is skipped when it lies past the
                        // end of the array.
                        iCharacterListingPointer = iSelectedCharacterPointer + iItemDestroyThreshold;

                        // Change the Character display focus if going forward
                        if (iSelectedCharacterPointer < iItemDestroyThreshold)
                        {
                            iDisplayedCharacterFocus = iSelectedCharacterPointer;
                        }
                        else if (iSelectedCharacterPointer >= iItemDestroyThreshold)
                        {
                            iDisplayedCharacterFocus = iItemDestroyThreshold;
                        }

                        #region Instantiate new Character listing
                        if (iCharacterListingPointer <= objAvailableCharacters.Length - 1)
                        {
                            // Placed at the rightmost avatar's position, then shifted 10 units
                            // right below.
                            GameObject Character = Instantiate (objAvailableCharacters[iCharacterListingPointer].gameobjAvatar, lstDisplayedCharacters[lstDisplayedCharacters.Count - 1].transform.position, new Quaternion (), transformUICanvas.GetChild (0));
                            skinSelect.LoadCharacterCustomisations (Character.transform.GetChild (0).GetChild (3));

                            lstDisplayedCharacters.Add(Character);
                            Character.transform.GetChild (0).GetComponent<Player_Movement>().DeclareCharSelectOption();

                            Character.transform.Translate (10f, 0f, 0f);
                            Character.transform.Rotate (0f, 135f, 0f);

                            // Spawn Lock UI if it is a Locked Character.
                            if (!bUnlockedCharacters[iCharacterListingPointer] && !InAppPurchase.instance.bUnlockEverything)
                            {
                                Instantiate (gameobjLockedContent, Character.transform.position, Quaternion.identity, Character.transform);
                            }

                            // Play Listing Sound
                            Character.transform.GetChild (0).GetComponent<Player_Movement>().PlayCharacterListingSound();
                        } 
                        #endregion

                        // Remove item from left-side if it is no longer visible
                        if (iSelectedCharacterPointer >= iMiddleItem)
                        {
                            // With 7 displayed and a threshold of 3, stepping from 2 to 3 only
                            // adds index 6, because the left side held fewer than three. Stepping
                            // from 3 to 4 adds index 7 and destroys index 0.
                            Destroy (lstDisplayedCharacters[0]);
                            lstDisplayedCharacters.RemoveAt (0);
                        }

                        // Update name label
                        textSelectionName.text = objAvailableCharacters[iSelectedCharacterPointer].strPresentedName;
                    }
                }

            }
            // Make the carouselled characters snap into position when the touch is released
            else if (!bOptionsAreSnapped)
            {
                // Runs once after a touch ends. Every avatar goes to (i - focus) * 10 on x, so
                // with focus 3, index 0 sits at -30, the focus at 0 and index 5 at 20. The three
                // branches below apply the same formula.
                for (int i = 0; i < lstDisplayedCharacters.Count; i++)
                {
                    // Place items before index at multiples below 0
                    if (i < iDisplayedCharacterFocus)
                    {
                        lstDisplayedCharacters[i].transform.localPosition = Vector3.right * ((i - iDisplayedCharacterFocus) * 10);
                    }

                    // Put focus item to 0
                    if (i == iDisplayedCharacterFocus)
                    {
                        lstDisplayedCharacters[i].transform.localPosition = Vector3.zero;
                    }

                    // Place items after index at multiples above 0
                    if (i > iDisplayedCharacterFocus)
                    {
                        lstDisplayedCharacters[i].transform.localPosition = Vector3.right * ((i - iDisplayedCharacterFocus) * 10);
                    }
                }
                // Cancels the drag offset applied while touching.
                transformCharSelectParent.localPosition = Vector3.zero;
                bOptionsAreSnapped = true;
            }

            // Check if we are able to select the current character
            if (iSelectedCharacterPointer != iPreviousSelectedCharacterPointer)
            {
                // Refreshes the select button only when the pointer has changed. Locked characters
                // hide it unless bUnlockEverything is set.
                if (iSelectedCharacterPointer >= 0 && iSelectedCharacterPointer < objAvailableCharacters.Length)
                {
                        if (!bUnlockedCharacters[iSelectedCharacterPointer] && !InAppPurchase.instance.bUnlockEverything)
                        {
                            gameobjSelectButton.SetActive (false);
                        }
                        else
                        {
                            gameobjSelectButton.SetActive (true);
                        }
                    }
                }
            if (iPreviousSelectedCharacterPointer != iSelectedCharacterPointer)
            {
                // Recorded after the check, so the refresh fires once per change.
                iPreviousSelectedCharacterPointer = iSelectedCharacterPointer;
            }
        }
    }

    /// <summary>
    /// Destroys the current player's parent object now and spawns the replacement after fDelay
    /// seconds. Invoke looks the method up by the string, which must match the method name.
    /// </summary>
    internal void DelayedInstantiateInitialPlayer (float fDelay)
    {
        if (Player_Movement.instance != null)
        {
            Destroy (Player_Movement.instance.transform.parent.gameObject);
        }

        Invoke("InstantiateInitialPlayer", fDelay);
    }

    public void InstantiateInitialPlayer ()
    {
        if (bRandomiseChar)
        {
            bool bUnlockAll = InAppPurchase.instance.bUnlockEverything;

            // Candidates are the indices whose flag is set, or every index when bUnlockEverything
            // is on. The integer Random.Range excludes its upper bound, so each candidate can be
            // picked.
            lstRandomCharOptions.Clear ();
            for (int i = 0; i < objAvailableCharacters.Length; i++)
            {
                if (bUnlockedCharacters[i] || bUnlockAll)
                {
                    lstRandomCharOptions.Add (i);
                }
            }
            iSelectedCharacterPointer = lstRandomCharOptions[UnityEngine.Random.Range (0, lstRandomCharOptions.Count)];
            iSelectedCharacter = iSelectedCharacterPointer;

            selectedCharacter = objAvailableCharacters[iSelectedCharacter];

            strSelectedCharacter = selectedCharacter.name;
        }

        // Skin randomizer
        if (skinSelect.bRandomiseSkin)
        {
            skinSelect.SelectRandomSkin ();
        }

        // Saves only when this call changed the character or the skin.
        if (bRandomiseChar || skinSelect.bRandomiseSkin)
        {
            Save ();
        }

        // Instantiate Characters
        transformPlayerParent = GameObject.Find ("Characters/Humans").transform;
        // The parent is looked up by path on each call. The avatar is placed under it at the
        // origin, facing 135 degrees.
        GameObject Character = Instantiate (objAvailableCharacters[iSelectedCharacter].gameobjAvatar, Vector3.zero, Quaternion.Euler (0f, 135f, 0f), transformPlayerParent);

        // No Character Option
        Character.transform.GetChild (0).GetComponent<Player_Movement>().DeclareInstance();

        // Game start is allowed and touch blocking lifted only once a player exists.
        GameOverseer.bCanStartGame = true;
        UIManager.instance.gameobjBlockTouchInput.SetActive (false);

        skinSelect.LoadCharacterCustomisations (Character.transform.GetChild (0).GetChild (3));

    }

    /// <summary>
    /// Spawns skinSelect.iLastDisplayedCharacter as the player, marks it as a carousel option and
    /// raises it 0.5 units, matching the lift DisplayCharacterOptions gives an existing player.
    /// CreateCharacterListing then takes this object for the selected slot instead of spawning a
    /// copy.
    /// </summary>
    public void InstantiateLastDisplayedPlayerAsCharSelectOption ()
    {
        transformPlayerParent = GameObject.Find ("Characters/Humans").transform;
        GameObject Character = Instantiate (objAvailableCharacters[skinSelect.iLastDisplayedCharacter].gameobjAvatar, Vector3.zero, Quaternion.Euler (0f, 135f, 0f), transformPlayerParent);

        // No Character Option
        Character.transform.GetChild (0).GetComponent<Player_Movement>().DeclareInstance();

        // Add into list of displayed characters
        Character.transform.GetChild (0).GetComponent<Player_Movement>().DeclareCharSelectOption();

        Character.transform.Translate (0f, 0.5f, 0f);

        // Movement stays off while the avatar stands in the carousel.
        Player_Movement.instance.enabled = false;

        skinSelect.LoadCharacterCustomisations (Character.transform.GetChild (0).GetChild (3));

    }

    /// <summary>
    /// Commits the carousel pointer as the selection and replaces the player with that character.
    /// The new object is left inactive, and nothing is saved here.
    /// </summary>
    public void AwardCharacterFromLootbox ()
    {
        iSelectedCharacter = iSelectedCharacterPointer;

        selectedCharacter = objAvailableCharacters[iSelectedCharacter];

        strSelectedCharacter = selectedCharacter.name;

        Destroy (Player_Movement.instance.transform.parent.gameObject);

        // Instantiate Characters
        transformPlayerParent = GameObject.Find ("Characters/Humans").transform;
        GameObject Character = Instantiate (objAvailableCharacters[iSelectedCharacter].gameobjAvatar, Vector3.zero, Quaternion.Euler (0f, 135f, 0f), transformPlayerParent);

        // No Character Option
        Character.transform.GetChild (0).GetComponent<Player_Movement>().DeclareInstance();

        // Set active and ready to display
        Character.transform.GetChild (0).GetComponent<Player_Movement>().LootboxRewardLoad();

        GameOverseer.bCanStartGame = true;

        skinSelect.LoadCharacterCustomisations (Character.transform.GetChild (0).GetChild (3));

        Character.SetActive (false);
    }

    /// <summary>
    /// Changes only the working flag. SelectCharacterOption commits it; otherwise
    /// ClearDisplayedOptions reverts it.
    /// </summary>
    public void ToggleRandomiseCharacter (bool bIsActive)
    {
        bRandomiseChar = bIsActive;
    }

    #region Display + Clear Character Selection Options
    /// <summary>
    /// Displays Characters on UI.
    /// Required: Save file contents loaded and assigned to iSelectedCharacter
    /// </summary>
    /// <param name="bIsFromMainMenu">If true, Character Selection is optimised for first-time display. Otherwise, optimise to display previous Character Skins</param>
    public void DisplayCharacterOptions (bool bIsFromMainMenu)
    {
        // Drops pending listing spawns from an earlier opening before the counters are reset.
        CancelInvoke();

        ClearDisplayedOptions (); // Doing the Invoke stuff involving last char might clear stuff

        bCanEscape = false;
        gObjPreventEscape.SetActive (true);

        if (bIsFromMainMenu)
        {
            // Set all the list pointers to the appropriate point
            iSelectedCharacterPointer = iSelectedCharacter;
            iPreviousSelectedCharacterPointer = iSelectedCharacterPointer;
            // Starts the listing pointer iItemDestroyThreshold places before the selection, so the
            // delayed spawns cover the window around it. With selection 5, threshold 3 and 7
            // displayed, they spawn indices 2 to 8.
            iCharacterListingPointer = iSelectedCharacterPointer - iItemDestroyThreshold;

            if (iSelectedCharacterPointer < iItemDestroyThreshold)
            {
                iDisplayedCharacterFocus = iSelectedCharacterPointer;
            }
            else
            {
                iDisplayedCharacterFocus = iItemDestroyThreshold;
            }


            // Spawn characters in Unity Visual Editor list order
            for (int i = 0; i < iQuantityOfItemsDisplayed; i++)
            {
                // One listing every 1/25 s (0, 0.04, 0.08 s and so on). Each call consumes the
                // next listing index, so the order of the calls fixes the order of the list.
                Invoke("CreateCharacterListing", i / 25f);
            }

            // Dragging and escaping become available once the last listing is due; 7 listings give
            // 0.28 s.
            Invoke("EnableSlideCarousel", iQuantityOfItemsDisplayed / 25f);
        }
        else
        {
            // Set all the list pointers to the appropriate point
            iSelectedCharacterPointer = skinSelect.iLastDisplayedCharacter;
            // Starts from the character skinSelect last displayed, not from the committed one.
            iCharacterListingPointer = iSelectedCharacterPointer - iItemDestroyThreshold;


            // Spawn the connected Last Character in the subsequent update. This character is the Character Select son
            Invoke("InstantiateLastDisplayedPlayerAsCharSelectOption", 0.01f);

            // Spawn characters in Unity Visual Editor list order
            for (int i = 0; i < iQuantityOfItemsDisplayed; i++)
            {
                Invoke("CreateCharacterListing", 0.01f + (i / 25f));
            }

            Invoke("EnableSlideCarousel", 0.37f);
        }

        // Prepare interface and inputs
        if (Player_Movement.instance != null)
        {
            // An existing player becomes the centre listing, so it is frozen and lifted 0.5 units.
            Player_Movement.instance.enabled = false;
            Player_Movement.instance.transform.parent.Translate (0f, 0.5f, 0f);
        }

        gameobjCancelButton.SetActive (true);
        gameobjLockedSelectButton.SetActive (true);
        // Check if we are able to select the current character
        if (!bUnlockedCharacters[iSelectedCharacterPointer] && !InAppPurchase.instance.bUnlockEverything)
        {
            gameobjSelectButton.SetActive (false);
        }
        else
        {
            gameobjSelectButton.SetActive (true);
        }
        textSelectionName.text = objAvailableCharacters[iSelectedCharacterPointer].strPresentedName;



        iIterator = 0;

        bAllowUpdates = true;

        TutorialManager.instance.CheckTutorialCharSelect ();
    }

    /// <summary>
    /// Called by name through Invoke once the listings are due. Touch input and escape become
    /// available together.
    /// </summary>
    private void EnableSlideCarousel ()
    {
        attachedSlideCarousel.enabled = true;
        AllowEscape();
    }


    /// <summary>
    /// Clears the current carousel of character selection options 
    /// </summary>
    /// <param name="exitToMenu"> If this is true we are just closing the existing menu and no movement is done on the center player </param>
    public void ClearDisplayedOptions (bool exitToMenu = false)
    {
        // Stops Update before the list it walks is emptied.
        bAllowUpdates = false;

        // Clear all Invoke commands for CreateCharacterListing
        CancelInvoke();

        // Clear Collection
        lstDisplayedCharacters.Clear();

        // Clear Container
        for (int i = 0; i < transformUICanvas.GetChild(0).childCount; i++)
        {
                // Destroy is deferred to the end of the frame, so childCount and the indices stay
                // stable while this loop runs. A player that CreateCharacterListing reparented
                // into this container is removed as well.
                Destroy (transformUICanvas.GetChild (0).GetChild (i).gameObject);
        }

        iIterator = 0;
        iPreviousCharacterPointer = 0;
        iCharacterListingPointer = 0;

        // Discards an uncommitted toggle change and syncs the UI toggle to the kept value.
        bRandomiseChar = bLastRandomiseChar;
        toggleRandomiseChar.isOn = bRandomiseChar;

        // Set this after everything else is done or everything else will likely use the incorrect iSelectedCharacterPointer
        if (iSelectedCharacterPointer < iItemDestroyThreshold)
        {
            iDisplayedCharacterFocus = iSelectedCharacterPointer;
        }
        else
        {
            iDisplayedCharacterFocus = iItemDestroyThreshold;
        }

        gameobjCancelButton.SetActive (false);
        gameobjSelectButton.SetActive (false);
        gameobjLockedSelectButton.SetActive (false);
        // Disabled so touches are ignored until the next EnableSlideCarousel.
        attachedSlideCarousel.enabled = false;
    }
    #endregion

    public void SelectCharacterOption ()
    {
        iSelectedCharacter = iSelectedCharacterPointer;
        selectedCharacter = objAvailableCharacters[iSelectedCharacter];
        strSelectedCharacter = selectedCharacter.name;
        bLastRandomiseChar = bRandomiseChar;
        Save ();
        SaveManager.instance.WriteAll ();

        // Runs after saving. If randomise is on, it replaces this choice with a random unlocked
        // character and saves again. The new player is parented under Characters/Humans, outside
        // the container that ClearDisplayedOptions then empties.
        InstantiateInitialPlayer ();

        // Clear all Invoke commands for CreateCharacterListing
        CancelInvoke("CreateCharacterListing");

        ClearDisplayedOptions(true);
    }

    #region Save Methods
    /// <summary>
    /// Required to overcome the Awake condition of the Persistent class
    /// </summary>
    protected override string SetKey()
    {
        return strUniqueIdentifier;
    }

    /// <summary>
    /// The format is index_name_flags_randomise. Flags has one entry per character, joined by '-',
    /// with "1" for unlocked and empty for locked. Index 2, name A and flags [true, false, true]
    /// with randomise off give "2_A_1--1_False". Load splits on '_' and reads the fields by
    /// position, so the name is expected to hold no underscore.
    /// </summary>
    protected override void Save()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log ("CharSelect Saved");
        }

        // Build a list of useable/non-useable Characters
        System.Text.StringBuilder strbuildGetOptions = new System.Text.StringBuilder ();
        for (int i = 0; i < bUnlockedCharacters.Length; i++)
        {
            if (bUnlockedCharacters[i])
            {
                strbuildGetOptions.Append (1);
            }

            strbuildGetOptions.Append ("-");
        }
        // Drops the trailing separator, so the number of entries equals the number of characters.
        strbuildGetOptions.Remove (strbuildGetOptions.Length - 1, 1);

        // Construct Save Data
        string strConstructCharacterSaveData = string.Concat (iSelectedCharacter, "_", strSelectedCharacter, "_", strbuildGetOptions, "_", bRandomiseChar);

        // Save the Data
        saveData.Save (strKey, strConstructCharacterSaveData);
    }

    protected override void Load()
    {
        string strLoadedData = string.Empty;

        // Sized from the Characters resources before parsing. Stored flags beyond that count are
        // ignored, and missing ones stay false.
        bUnlockedCharacters = new bool[Resources.LoadAll<Character>("Characters").Length];

        if (saveData.Load (strKey, ref strLoadedData))
        {
            string[] strLoadedCharacterData = strLoadedData.Split ('_');

            iSelectedCharacter = int.Parse (strLoadedCharacterData[0]);

            strSelectedCharacter = strLoadedCharacterData[1];

            // A save without the fourth field throws on the index; the catch keeps bRandomiseChar
            // false as set just before.
            try
            {
                bRandomiseChar = false;
                if (bool.TryParse (strLoadedCharacterData[3], out bRandomiseChar))
                {
                    toggleRandomiseChar.isOn = bRandomiseChar;
                    bLastRandomiseChar = bRandomiseChar;

                }
                else
                {
                    toggleRandomiseChar.isOn = false;
                    bLastRandomiseChar = false;
                }
            }
            catch
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log ("No character randomisation settings exist");
                }
            }


            // Load this so that I/AP can load lock/unlock state for this Character
            strLoadedCharacterData = strLoadedCharacterData[2].Split('-');
            // Assigns only as many flags as both lists hold; shorter data leaves the remaining
            // characters locked.
            if (strLoadedCharacterData.Length < bUnlockedCharacters.Length)
            {
                for (int i = 0; i < strLoadedCharacterData.Length; i++)
                {
                    bUnlockedCharacters[i] = (strLoadedCharacterData[i].Length == 0) ? false : true;
                }
            }
            else // Just assign everything
            {
                for (int i = 0; i < bUnlockedCharacters.Length; i++)
                {
                    bUnlockedCharacters[i] = (strLoadedCharacterData[i].Length == 0) ? false : true;
                }
            }

        }
        else
        {
            // With no save data, defaults to index 0 and the resource name "000".
            iSelectedCharacter = 0;
            strSelectedCharacter = "000";
        }

        // Resolved by name under Resources/Characters. If that fails, the first asset LoadAll
        // returns is used and the index is reset to 0 to match.
        selectedCharacter = Resources.Load<Character>("Characters/" + strSelectedCharacter);
        if (selectedCharacter == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError ("ERROR :: Could not find the saved Character, attempting alternate solution");
            }

            selectedCharacter = Resources.LoadAll<Character>("Characters")[0];
            if (selectedCharacter == null)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogError ("ERROR (Cont.) :: Alternative Character load solution failed");
                }
            }
            else
            {
                iSelectedCharacter = 0;
                strSelectedCharacter = selectedCharacter.name;
            }

        }

    }

    /// <summary>
    /// Resets only the selection index before saving. The stored name and unlock flags keep their
    /// current values.
    /// </summary>
    internal void WipeProgress ()
    {
        iSelectedCharacter = 0;
        Save ();
    }

    /// <summary>
    /// Indexes bUnlockedCharacters by position in LoadAll's result, relying on the same order as
    /// Load and LoadAvailableCharacters. Default characters become unlocked; Loot characters are
    /// locked only on a full reset and otherwise keep their state; Undefined ones are locked.
    /// Nothing is saved here.
    /// </summary>
    internal void LoadDefaults (bool bFullReset = false)
    {
        bRandomiseChar = false;
        bLastRandomiseChar = false;
        toggleRandomiseChar.isOn = false;

        Character[] charsAll = Resources.LoadAll<Character> ("Characters");

        int i = 0;
        foreach (Character selChar in charsAll)
        {
            if (selChar.contentSource == Character.ContentSourceOptions.Default)
            {
                bUnlockedCharacters[i] = true;
            }
            else if (selChar.contentSource == Character.ContentSourceOptions.Loot)
            {
                if (bFullReset)
                {
                    bUnlockedCharacters[i] = false;
                }
            }
            else if (selChar.contentSource == Character.ContentSourceOptions.Undefined)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogError ("ERROR :: Character source not defined");
                }

                bUnlockedCharacters[i] = false;
            }
            i++;
        }
    }

    internal void UnlockPurchasedContent ()
    {
    }
    #endregion

    #region Util
    /// <summary>
    /// Hides the escape blocker shown by DisplayCharacterOptions.
    /// </summary>
    private void AllowEscape ()
    {
        bCanEscape = true;
        gObjPreventEscape.SetActive (false);
    }
    #endregion

    /// <summary>
    /// Bound to TouchStarted. Fixes the drag origin so Update measures offsets from the pointer at
    /// touch start, and requests a snap for when the touch ends.
    /// </summary>
    private void StartTouch ()
    {
        bTouchActive = true;
        bOptionsAreSnapped = false;
        iPreviousCharacterPointer = iSelectedCharacterPointer;
    }

    /// <summary>
    /// Handles one carousel slot per call, driven by the Invokes in DisplayCharacterOptions.
    /// </summary>
    private void CreateCharacterListing ()
    {
        // Skip the character choice if it is out of range
        if (iCharacterListingPointer >= 0 && iCharacterListingPointer < objAvailableCharacters.Length)
        {
            // Only instantiate a new character if it's not the one we are currently using. Otherwise, use the one in the Character Selector
            if (iCharacterListingPointer != iSelectedCharacterPointer || Player_Movement.instance == null)
            {
                // Spawned at the container position, then placed 10 units per index away from the
                // selection, so listing 3 with selection 5 sits at -20.
                GameObject Character = Instantiate (objAvailableCharacters[iCharacterListingPointer].gameobjAvatar, transformUICanvas.position, new Quaternion (), transformUICanvas.GetChild (0));
                skinSelect.LoadCharacterCustomisations (Character.transform.GetChild (0).GetChild (3));

                // Insert the new character into the appropriate index
                lstDisplayedCharacters.Insert (iIterator, Character);

                Character.transform.GetChild(0).GetComponent<Player_Movement>().DeclareCharSelectOption();


                #region Character placement and Character selection UI
                // Place the character in the UI in relation to how it will be displayed in the scroll rect
                Character.transform.localPosition = Vector3.right * ((iCharacterListingPointer - iSelectedCharacterPointer) * 10);
                Character.transform.Rotate(0f, 135f, 0f);

                if (!bUnlockedCharacters[iCharacterListingPointer] && !InAppPurchase.instance.bUnlockEverything)
                {
                    Instantiate (gameobjLockedContent, Character.transform.position, Quaternion.identity, Character.transform);
                } 
                #endregion

                // Play Listing Sound
                Character.transform.GetChild (0).GetComponent<Player_Movement>().PlayCharacterListingSound();
            }
            // If this is the one we are using, just take the character from the player and use that instead.
            else if (iCharacterListingPointer == iSelectedCharacterPointer && Player_Movement.instance != null)
            {
                // Get a reference to the character's parent
                Transform Character = Player_Movement.instance.transform.parent;
                // The selected slot reuses the live player instead of a copy, and its collider is
                // turned off while it sits in the carousel. SetParent keeps the world position,
                // including the 0.5-unit lift.
                lstDisplayedCharacters.Insert (iIterator, Character.gameObject);
                Character.SetParent (transformUICanvas.GetChild (0));

                Character.transform.GetChild (0).GetComponent<BoxCollider>().enabled = false;

                Player_Movement.instance.DeclareCharSelectOption();

                // Spawn Lock UI if it is a Locked Character.
                if (!bUnlockedCharacters[iCharacterListingPointer] && !InAppPurchase.instance.bUnlockEverything)
                {
                    Instantiate (gameobjLockedContent, Player_Movement.instance.transform.parent.position, Quaternion.identity, Player_Movement.instance.transform.parent.transform);
                }
            }

            // Advanced only for slots in range, so skipped indices leave no gap in the list.
            iIterator++;
        }

        iCharacterListingPointer++;
    }

    /// <summary>
    /// Bound to TouchEnded. Update stops dragging and, since bOptionsAreSnapped is still false,
    /// snaps the row on its next run.
    /// </summary>
    private void ThrowCarousel ()
    {
        bTouchActive = false;
        fLastCarouselRelativePos = 0f;

    }

    /// <summary>
    /// Replaces the array with every Character asset under Resources/Characters.
    /// </summary>
    internal void LoadAvailableCharacters ()
    {
        if (objAvailableCharacters.Length > 0)
        {
            objAvailableCharacters = new Character[0];
        }
        objAvailableCharacters = Resources.LoadAll<Character> ("Characters");
    }

    /// <summary>
    /// Until LoadAvailableCharacters runs again, any index into objAvailableCharacters is out of
    /// range.
    /// </summary>
    internal void ClearAvailableCharacters ()
    {
        objAvailableCharacters = new Character[0];
    }

    /// <summary>
    /// Marks the current pointer as already handled, so Update does not redo the select button
    /// check. Stores the committed selection for UsePreviousCharacter, then unlocks, saves and
    /// returns the character's display name.
    /// </summary>
    internal string UnlockContentAndSave (int iContentToUnlock)
    {
        iPreviousSelectedCharacterPointer = iSelectedCharacterPointer;
        iLastChar = iSelectedCharacter;
        bUnlockedCharacters[iContentToUnlock] = true;
        Save ();

        return objAvailableCharacters[iContentToUnlock].strPresentedName;
    }

    /// <summary>
    /// Locks the character, saves and returns its display name. The carousel and the select button
    /// are left as they are.
    /// </summary>
    internal string LockContentAndSave (int iContentToLock)
    {
        bUnlockedCharacters[iContentToLock] = false;
        Save ();

        return objAvailableCharacters[iContentToLock].strPresentedName;
    }

    /// <summary>
    /// Moves the pointer back to the selection stored by UnlockContentAndSave, destroys the current
    /// player and commits through SelectCharacterOption. That call overwrites the selectedCharacter
    /// and strSelectedCharacter values set here.
    /// </summary>
    public void UsePreviousCharacter ()
    {
        iSelectedCharacterPointer = iLastChar;
        iPreviousSelectedCharacterPointer = iSelectedCharacterPointer;

        selectedCharacter = objAvailableCharacters[iSelectedCharacter];
        strSelectedCharacter = selectedCharacter.name;

        Destroy (Player_Movement.instance.transform.parent.gameObject);

        SelectCharacterOption ();
    }
}
