/*
 * Runs the skin picker for the currently chosen character and stores the chosen skin, the per-skin
 * unlock flags and the randomise setting through the Persistent base's Save and Load.
 * DisplayCharacterSkinOptions opens the picker. It spawns one preview listing per timed Invoke and
 * enables the SlideCarousel once every listing has had its turn. While a touch is active, Update
 * turns the drag into single steps of iSelectedSkinPointer, spawning a preview at one edge and
 * destroying one at the other. When the touch ends, Update snaps the listings into place.
 * SelectCharacterSkinOption commits the pointer, rebuilds the cosmetics on
 * gameObjectCustomisationTarget, saves and tears the picker down through ClearDisplayedOptions.
 * LoadCharacterCustomisations then copies that target onto another character's rig.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using System.Text;

public class CharacterSkinSelect : Persistent
{
    /// <summary>
    /// Assigned in Awake, so it refers to whichever instance woke last.
    /// </summary>
    internal static CharacterSkinSelect instance;

    [SerializeField] CharacterSelect charSelect;

    /// <summary>
    /// False from the moment the picker opens until EnableSlideCarousel runs. The gObjPreventEscape
    /// object is shown for that same period.
    /// </summary>
    bool bCanEscape;

    /// <summary>
    /// Gates all of Update. DisplayCharacterSkinOptions sets it, and ClearDisplayedOptions clears
    /// it.
    /// </summary>
    bool bAllowUpdates = false;

    public GameObject gObjPreventEscape;

    // Unlock buttons on the skin selection screen
    internal bool bUnlockAllSkins = false;

    internal bool bRandomiseSkin = false;

    /// <summary>
    /// The randomise setting as last committed by SelectCharacterSkinOption or Load.
    /// ClearDisplayedOptions restores bRandomiseSkin from it, so a toggle change made without
    /// confirming is discarded.
    /// </summary>
    internal bool bLastRandomiseSkin = false;

    public Toggle toggleRandomiseSkin;

    SlideCarousel attachedSlideCarousel;

    bool bTouchActive;

    float fCarouselPosition;

    int iScreenWidth;

    float fListWidth;

    float fLastCarouselRelativePos;

    public Text textSelectionName;

    /// <summary>
    /// While browsing, the selected pointer is the skin under the centre. The previous selected
    /// pointer is last frame's value, used to detect changes. The previous skin pointer is the
    /// selection when the current touch began. The listing pointer is the next skin index to spawn.
    /// iIterator is the list slot where the next spawned listing is inserted.
    /// </summary>
    int iSelectedSkinPointer, iPreviousSelectedSkinPointer, iPreviousSkinPointer, iSkinListingPointer, iIterator;

    public Transform transformSkinSelectParent;

    internal CharacterSkin selectedSkin { get; private set; }

    int iLastSkin = 0;

    /// <summary>
    /// Indexed in parallel with bUnlockedSkins. Both come from Resources.LoadAll on "Skins", so
    /// entry i in each refers to the same skin.
    /// </summary>
    public CharacterSkin[] objAvailableSkins = new CharacterSkin[0];

    public bool[] bUnlockedSkins = new bool[0];

    [Header("Available Customisations")]
    public GameObject gameobjLockedContent;

    [Tooltip("For use with CharacterSelect, allows it to function with this script effectively")]
    internal int iLastDisplayedCharacter;

    int iLastUsedSkin;

    [Header("Customisation Target")]
    public GameObject gameObjectCustomisationTarget;

    [Header("Selected Customisations")]
    public int iSelectedSkin;
    public string strSelectedSkin = string.Empty;

    /// <summary>
    /// Rebuilt on each SelectRandomSkin call. It holds the indices of the skins that qualify for a
    /// random pick.
    /// </summary>
    List<int> lstRandomSkinOptions = new List<int>();

    [Header("UI Components")]
    [SerializeField] Transform transformUICanvas;

    [SerializeField] GameObject gameobjCancelButton;

    [SerializeField] GameObject gameobjSelectButton;

    [Header("Number of items displayed")]
    [SerializeField] int iQuantityOfItemsDisplayed;

    /// <summary>
    /// The 1-based middle position of the displayed row, e.g. 7 items gives (7 - 1) / 2 + 1 = 4.
    /// Update uses it to decide when an edge listing is far enough away to destroy.
    /// </summary>
    int iMiddleItem;

    /// <summary>
    /// How many skins from the selection the outermost listing sits. New previews are spawned at
    /// the selection plus or minus this value, and it caps iDisplayedSkinFocus.
    /// </summary>
    [SerializeField] int iItemDestroyThreshold;

    /// <summary>
    /// False from the start of a touch until Update has laid the listings back out on the 10-unit
    /// grid.
    /// </summary>
    bool bOptionsAreSnapped = true;

    /// <summary>
    /// Kept ordered left to right by skin index. Index iDisplayedSkinFocus always holds the
    /// selected skin's preview.
    /// </summary>
    public List<GameObject> lstDisplayedCustomisations = new List<GameObject>();

    /// <summary>
    /// The list index of the selected skin's listing. It equals the selected pointer near the left
    /// end, and iItemDestroyThreshold otherwise, because fewer listings exist to the left there.
    /// </summary>
    int iDisplayedSkinFocus = 3;

    protected override void Awake()
    {
        // Ensure Persistent handles awake as normal
        base.Awake();

        // Other scripts reach the picker through this static reference.
        instance = this;

        LoadAvailableSkins();

        attachedSlideCarousel = GetComponent<SlideCarousel>();

        iScreenWidth = Screen.width;

        // Negative so that dragging right lowers the skin pointer. The screen width cancels out
        // again in Update.
        fListWidth = iScreenWidth / -150f;

        iMiddleItem = (iQuantityOfItemsDisplayed - 1) / 2 + 1;

        // The unlock-all setting is read from SaveManager, so SaveManager.instance must already
        // exist when this Awake runs.
        bUnlockAllSkins = SaveManager.instance.bUnlockAllItems;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Touch start records the drag origin, and touch end lets Update snap the row. Both
        // handlers are removed in OnDisable so a disabled picker stops reacting.
        attachedSlideCarousel.TouchStarted += StartTouch;

        attachedSlideCarousel.TouchEnded += ThrowCarousel;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        attachedSlideCarousel.TouchStarted -= StartTouch;

        attachedSlideCarousel.TouchEnded -= ThrowCarousel;
    }

    /// <summary>
    /// Only flips the flags in memory. Nothing is saved until a Save call.
    /// </summary>
    internal void UnlockAllSkins()
    {
        bUnlockAllSkins = true;

        // Unlock all skins
        for (int i = 0; i < bUnlockedSkins.Length; i++)
        {
            bUnlockedSkins[i] = true;
        }
    }

    /// <summary>
    /// Picks uniformly among the unlocked skins, or among all of them when everything is unlocked,
    /// and applies the pick straight to the customisation target. At least one index must qualify,
    /// because the chosen index is read from the list directly.
    /// </summary>
    internal void SelectRandomSkin()
    {
        bool bAllItemsUnlocked = InAppPurchase.instance.bUnlockEverything;

        // Reset the list of skins that may provide random choices
        lstRandomSkinOptions.Clear();

        for (int i = 0; i < objAvailableSkins.Length; i++)
        {
            if (bUnlockedSkins[i] || bAllItemsUnlocked)
            {
                lstRandomSkinOptions.Add(i);
            }
        }

        // Random.Range with int arguments excludes the upper bound, so every list entry can be
        // chosen. For example, with entries {0, 2, 5} the call draws 0, 1 or 2.
        iSelectedSkinPointer = lstRandomSkinOptions[UnityEngine.Random.Range(0, lstRandomSkinOptions.Count)];

        iSelectedSkin = iSelectedSkinPointer;

        selectedSkin = objAvailableSkins[iSelectedSkin];

        strSelectedSkin = selectedSkin.name;

        SetCharacterCustomizations();
    }

    public void ToggleRandomiseSkin(bool bIsActive)
    {
        bRandomiseSkin = bIsActive;
    }

    private void Update()
    {
        // Each frame either follows the drag or snaps once after release. It then refreshes the
        // select button whenever the pointer has moved.
        if (bAllowUpdates)
        {
            if (bTouchActive)
            {     
                // A drag of 75 units of fRelativePosition moves the row 75 × 2 / 15 = 10 units,
                // which is exactly one listing's spacing.
                transformSkinSelectParent.localPosition = new Vector3(attachedSlideCarousel.fRelativePosition * 2.0f / 15.0f, 0.0f, 0.0f);

                // This reduces to -fRelativePosition / 75 whatever the screen width. For example,
                // a drag of -150 gives +2 slots.
                fCarouselPosition = attachedSlideCarousel.fRelativePosition * 2.0f * fListWidth / (iScreenWidth);

                // The target is measured from the pointer at touch start, not from the current
                // pointer, so the drag is absolute.
                int iLocalPointer = iPreviousSkinPointer + Mathf.RoundToInt(fCarouselPosition);

                // The pointer moves at most one step per frame toward iLocalPointer. A fast drag
                // is caught up over the following frames.
                if (iLocalPointer != iSelectedSkinPointer)
                {
                    if (iLocalPointer < iSelectedSkinPointer)
                    {
                        if (iSelectedSkinPointer - 1 >= 0)
                        {
                            iSelectedSkinPointer--;

                            // The skin that should appear at the new left edge,
                            // iItemDestroyThreshold positions left of the selection. It is
                            // negative near the start of the list, and then nothing is spawned.
                            iSkinListingPointer = iSelectedSkinPointer - iItemDestroyThreshold;

                            if (iSelectedSkinPointer < iItemDestroyThreshold)
                            {
                                iDisplayedSkinFocus = iSelectedSkinPointer;
                            }
                            else if(iSelectedSkinPointer >= iItemDestroyThreshold)
                            {
                                iDisplayedSkinFocus = iItemDestroyThreshold;
                            }

                            // If there is another skin available to the left, create it
                            if (iSkinListingPointer >= 0)
                            {
                                // The preview is spawned at the current leftmost listing's
                                // position and pushed a further 10 units left. This requires the
                                // list to be non-empty. It uses the selected character's avatar so
                                // the preview matches the character being dressed.
                                GameObject gameobjCreatedPreviewSkinListing = Instantiate(charSelect.objAvailableCharacters[charSelect.iSelectedCharacterPointer].gameobjAvatar, lstDisplayedCustomisations[0].transform.position, new Quaternion(), transformUICanvas.GetChild(0));

                                lstDisplayedCustomisations.Insert(0, gameobjCreatedPreviewSkinListing);

                                gameobjCreatedPreviewSkinListing.transform.GetChild(0).GetComponent<Player_Movement>().DeclareCharSelectOption();

                                LoadSkinSelectCustomizations(iSkinListingPointer, gameobjCreatedPreviewSkinListing.transform.GetChild(0).GetChild(3));

                                gameobjCreatedPreviewSkinListing.transform.Translate(-10, 0, 0);

                                gameobjCreatedPreviewSkinListing.transform.Rotate(0, 135, 0);

                                // A padlock overlay is parented to locked previews unless
                                // everything is unlocked. The same test hides the select button
                                // further down.
                                if (bUnlockedSkins[iSkinListingPointer] == false && InAppPurchase.instance.bUnlockEverything == false)
                                {
                                    Instantiate(gameobjLockedContent, gameobjCreatedPreviewSkinListing.transform.position, Quaternion.identity,  gameobjCreatedPreviewSkinListing.transform);
                                }

                                gameobjCreatedPreviewSkinListing.transform.GetChild(0).GetComponent<Player_Movement>().PlayCharacterListingSound();
                            }

                            // Remove the last skin to the right if we're going far enough to the left
                            if (iSelectedSkinPointer < objAvailableSkins.Length - iMiddleItem)
                            {
                                // With 10 skins, 7 displayed (so iMiddleItem is 4) and a threshold
                                // of 3, stepping from 6 to 5 destroys skin 9. Stepping from 7 to 6
                                // keeps skin 9, because it is still within 3 of the selection.
                                Destroy(lstDisplayedCustomisations[lstDisplayedCustomisations.Count - 1]);

                                lstDisplayedCustomisations.RemoveAt(lstDisplayedCustomisations.Count - 1);
                            }

                            textSelectionName.text = objAvailableSkins[iSelectedSkinPointer].strPresentedName;
                        }     
                    }
                    else if (iLocalPointer > iSelectedSkinPointer)
                    {
                        // The selection stops at the last skin, so dragging further right has no
                        // effect.
                        if (iSelectedSkinPointer < objAvailableSkins.Length - 1)
                        {
                            iSelectedSkinPointer++;

                            // The skin that should appear at the new right edge. It can exceed the
                            // last index near the end of the list, and then nothing is spawned.
                            iSkinListingPointer = iSelectedSkinPointer + iItemDestroyThreshold;

                            if (iSelectedSkinPointer < iItemDestroyThreshold)
                            {
                                iDisplayedSkinFocus = iSelectedSkinPointer;
                            }
                            else if (iSelectedSkinPointer >= iItemDestroyThreshold)
                            {
                                iDisplayedSkinFocus = iItemDestroyThreshold;
                            }

                            if (iSkinListingPointer <= objAvailableSkins.Length - 1)
                            {
                                // Appended after the current rightmost listing and moved 10 units
                                // right, mirroring the left-hand branch.
                                GameObject gameobjCreatedPreviewSkinListing = Instantiate(charSelect.objAvailableCharacters[charSelect.iSelectedCharacterPointer].gameobjAvatar, lstDisplayedCustomisations[lstDisplayedCustomisations.Count - 1].transform.position, new Quaternion(), transformUICanvas.GetChild(0));

                                lstDisplayedCustomisations.Add(gameobjCreatedPreviewSkinListing);

                                gameobjCreatedPreviewSkinListing.transform.GetChild(0).GetComponent<Player_Movement>().DeclareCharSelectOption();

                                LoadSkinSelectCustomizations(iSkinListingPointer, gameobjCreatedPreviewSkinListing.transform.GetChild(0).GetChild(3));

                                gameobjCreatedPreviewSkinListing.transform.Translate(10, 0, 0);

                                gameobjCreatedPreviewSkinListing.transform.Rotate(0, 135, 0);

                                if (bUnlockedSkins[iSkinListingPointer] == false && InAppPurchase.instance.bUnlockEverything == false)
                                {
                                    Instantiate(gameobjLockedContent, gameobjCreatedPreviewSkinListing.transform.position, Quaternion.identity, gameobjCreatedPreviewSkinListing.transform);
                                }

                                gameobjCreatedPreviewSkinListing.transform.GetChild(0).GetComponent<Player_Movement>().PlayCharacterListingSound();
                            }

                            // Remove the last skin to the left if we're going far enough to the right
                            if (iSelectedSkinPointer >= iMiddleItem)
                            {
                                // With iMiddleItem 4 and a threshold of 3, stepping from 3 to 4
                                // destroys skin 0's listing. Stepping from 2 to 3 keeps it, since
                                // it is still 3 away.
                                Destroy(lstDisplayedCustomisations[0]);

                                lstDisplayedCustomisations.RemoveAt(0);
                            }

                            textSelectionName.text = objAvailableSkins[iSelectedSkinPointer].strPresentedName;
                        }
                    }             
                }
            }
            else
            {
                // Runs once after each release. StartTouch clears the flag, and this block sets it
                // again.
                if (!bOptionsAreSnapped)
                {
                    // Every listing is placed at (i - focus) × 10 on x, which puts the focus at 0.
                    // For example, with focus 1, list entry 0 sits at -10 and entry 3 at +20.
                    for (int i = 0; i < lstDisplayedCustomisations.Count; i++)
                    {
                        if (i < iDisplayedSkinFocus)
                        {
                            lstDisplayedCustomisations[i].transform.localPosition = Vector3.right * ((i - iDisplayedSkinFocus) * 10);
                        }

                        if (i == iDisplayedSkinFocus)
                        {
                            lstDisplayedCustomisations[i].transform.localPosition = Vector3.zero;
                        }

                        if (i > iDisplayedSkinFocus)
                        {
                            lstDisplayedCustomisations[i].transform.localPosition = Vector3.right * ((i - iDisplayedSkinFocus) * 10);
                        }
                    }

                    // The parent's drag offset is cleared at the same time. The children's grid
                    // positions alone then carry the layout.
                    transformSkinSelectParent.localPosition = Vector3.zero;

                    bOptionsAreSnapped = true;

                }
            }

            // The select button is shown only for a skin that is unlocked or covered by the
            // unlock-everything purchase. It is re-evaluated only when the pointer changes.
            if (iSelectedSkinPointer != iPreviousSelectedSkinPointer)
            {
                if (iSelectedSkinPointer >= 0)
                {
                    if (iSelectedSkinPointer < objAvailableSkins.Length)
                    {
                        if (bUnlockedSkins[iSelectedSkinPointer] == false && InAppPurchase.instance.bUnlockEverything == false)
                        {
                            gameobjSelectButton.SetActive(false);
                        }
                        else
                        {
                            gameobjSelectButton.SetActive(true);
                        }
                    }
                }
            }

            if (iPreviousSelectedSkinPointer != iSelectedSkinPointer)
            {
                iPreviousSelectedSkinPointer = iSelectedSkinPointer;
            }
        }
    }

    /// <summary>
    /// Copies the skin as assembled on gameObjectCustomisationTarget onto another character. It
    /// applies the material and animator to that rig and hides the base cosmetics the skin
    /// replaces. It then aligns the copy's slots to the rig's existing first child and deletes the
    /// old children. The rig's parent must hold a Renderer at child 0, an Animator on itself and
    /// the five base cosmetic slots under child 2.
    /// </summary>
    internal void LoadCharacterCustomisations(Transform customizationParent)
    {
        // Instantiate copies the whole target hierarchy, including the cosmetics that
        // SetCharacterCustomizations placed in its slots. The copy is appended as the last child
        // of customizationParent.
        Transform transformNewCustomisationTarget = Instantiate(gameObjectCustomisationTarget, customizationParent.position, customizationParent.rotation, customizationParent).transform;

        // Update the body mesh
        if (selectedSkin.mat != null)
        {
            customizationParent.parent.GetChild(0).GetComponent<Renderer>().material = selectedSkin.mat;
        }

        // Update the animator
        if (selectedSkin.anim != null)
        {
            customizationParent.parent.GetComponent<Animator>().runtimeAnimatorController = selectedSkin.anim;
        }

        // Deactivate base cosmetics if required
        if (selectedSkin.gameobjHead)
        {
            // Slot order under child 2 is head, face, hand, back, FX. The same order is used for
            // the cosmetic slots everywhere in this class.
            customizationParent.parent.GetChild(2).GetChild(0).gameObject.SetActive(false);
        }

        if (selectedSkin.gameobjFace)
        {
            customizationParent.parent.GetChild(2).GetChild(1).gameObject.SetActive(false);
        }

        if (selectedSkin.gameobjHand)
        {
            customizationParent.parent.GetChild(2).GetChild(2).gameObject.SetActive(false);
        }

        if (selectedSkin.gameobjBack)
        {
            customizationParent.parent.GetChild(2).GetChild(3).gameObject.SetActive(false);
        }

        if (selectedSkin.gameobjFX)
        {
            customizationParent.parent.GetChild(2).GetChild(4).gameObject.SetActive(false);
        }

        // The first existing child holds the slot placement for this rig. Each slot child of the
        // copy takes that child's position, rotation and scale, matched by index.
        Transform objectToCopyFrom = customizationParent.GetChild(0);

        int iIterations = transformNewCustomisationTarget.childCount;

        for(int i = 0; i < iIterations; i++)
        {
            transformNewCustomisationTarget.GetChild(i).position = objectToCopyFrom.GetChild(i).position;

            transformNewCustomisationTarget.GetChild(i).rotation = objectToCopyFrom.GetChild(i).rotation;

            transformNewCustomisationTarget.GetChild(i).localScale = objectToCopyFrom.GetChild(i).localScale;
        }

        // Clean up old items  
        int iCustomizationsChildren = customizationParent.childCount - 1;

        // Every child except the last is removed, and the last is the copy made above. Destroy is
        // deferred to the end of the frame, so GetChild(i) still indexes the original children
        // throughout the loop.
        for (int i = 0; i < iCustomizationsChildren; i++)
        {
            Destroy(customizationParent.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Dresses one preview listing with the skin at iCustomisationNumber. Unlike
    /// LoadCharacterCustomisations, it also re-shows each base cosmetic the skin leaves empty. The
    /// argument must be child 3 of its parent, as at every call here.
    /// </summary>
    void LoadSkinSelectCustomizations(int iCustomisationNumber, Transform transformCustomisationTarget)
    {
        // Reset the character's body
        CharacterSkin selectedCustomization = objAvailableSkins[iCustomisationNumber];

        // Update the body mesh
        if (selectedCustomization.mat != null)
        {
            transformCustomisationTarget.parent.GetChild(0).GetComponent<Renderer>().material = selectedCustomization.mat;
        }

        // Update the animator
        if (selectedCustomization.anim != null)
        {
            transformCustomisationTarget.parent.GetComponent<Animator>().runtimeAnimatorController = selectedCustomization.anim;
        }

        // From here on, slot k is this node's child k. The later target.parent.parent.GetChild(3)
        // path leads back to the original argument, so each cosmetic is parented under the same
        // slot it takes its position from.
        transformCustomisationTarget = transformCustomisationTarget.GetChild(0);

        if (selectedCustomization.gameobjHead != null)
        {
            Instantiate(selectedCustomization.gameobjHead, transformCustomisationTarget.GetChild(0).position, transformCustomisationTarget.GetChild(0).rotation, transformCustomisationTarget.parent.parent.GetChild(3).GetChild(0).GetChild(0));

            // The base cosmetic for a slot is hidden when the skin supplies its own. It is shown
            // again otherwise, so a reused rig does not keep a stale hidden state.
            transformCustomisationTarget.parent.parent.GetChild(2).GetChild(0).gameObject.SetActive(false);
        }
        else
        {
            transformCustomisationTarget.parent.parent.GetChild(2).GetChild(0).gameObject.SetActive(true);
        }

        if (selectedCustomization.gameobjFace != null)
        {
            Instantiate(selectedCustomization.gameobjFace, transformCustomisationTarget.GetChild(1).position, transformCustomisationTarget.GetChild(1).rotation, transformCustomisationTarget.parent.parent.GetChild(3).GetChild(0).GetChild(1));

            transformCustomisationTarget.parent.parent.GetChild(2).GetChild(1).gameObject.SetActive(false);
        }
        else
        {
            transformCustomisationTarget.parent.parent.GetChild(2).GetChild(1).gameObject.SetActive(true);
        }

        if (selectedCustomization.gameobjHand != null)
        {
            Instantiate(selectedCustomization.gameobjHand, transformCustomisationTarget.GetChild(2).position, transformCustomisationTarget.GetChild(2).rotation, transformCustomisationTarget.parent.parent.GetChild(3).GetChild(0).GetChild(2));

            transformCustomisationTarget.parent.parent.GetChild(2).GetChild(2).gameObject.SetActive(false);
        }
        else
        {
            transformCustomisationTarget.parent.parent.GetChild(2).GetChild(2).gameObject.SetActive(true);
        }

        if (selectedCustomization.gameobjBack != null)
        {
            Instantiate(selectedCustomization.gameobjBack, transformCustomisationTarget.GetChild(3).position, transformCustomisationTarget.GetChild(3).rotation, transformCustomisationTarget.parent.parent.GetChild(3).GetChild(0).GetChild(3));

            transformCustomisationTarget.parent.parent.GetChild(2).GetChild(3).gameObject.SetActive(false);
        }
        else
        {
            transformCustomisationTarget.parent.parent.GetChild(2).GetChild(3).gameObject.SetActive(true);
        }

        if (selectedCustomization.gameobjFX != null)
        {
            Instantiate(selectedCustomization.gameobjFX, transformCustomisationTarget.GetChild(4).position, transformCustomisationTarget.GetChild(4).rotation, transformCustomisationTarget.parent.parent.GetChild(3).GetChild(0).GetChild(4));

            transformCustomisationTarget.parent.parent.GetChild(2).GetChild(4).gameObject.SetActive(false);
        }
        else
        {
            transformCustomisationTarget.parent.parent.GetChild(2).GetChild(4).gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Rebuilds the five cosmetic slots on gameObjectCustomisationTarget from selectedSkin.
    /// selectedSkin must therefore be set beforehand.
    /// </summary>
    public void SetCharacterCustomizations()
    {
        Transform customizationParent = gameObjectCustomisationTarget.transform;
         
        int iIterations = 0;

        // Clean up old and placeholder cosmetics
        for (int i = 0; i < customizationParent.childCount; i++)
        {
            // DestroyImmediate removes the child at once. The count is therefore read before the
            // inner loop, and the loop always takes child 0.
            iIterations = customizationParent.GetChild(i).childCount;
            if (iIterations > 0)
            {
                for (int j = 0; j < iIterations; j++)
                {
                    // Each destroy removes the child at once, so the next one is always child 0.
                    DestroyImmediate(customizationParent.GetChild(i).GetChild(0).gameObject);
                }
            }
        }

        // Slots with no cosmetic for this skin stay empty after the cleanup above.
        if (selectedSkin.gameobjHead != null)
        {
            Instantiate(selectedSkin.gameobjHead, customizationParent.GetChild(0).position, customizationParent.GetChild(0).rotation, customizationParent.GetChild(0));
        }

        if (selectedSkin.gameobjFace != null)
        {
            Instantiate(selectedSkin.gameobjFace, customizationParent.GetChild(1).position, customizationParent.GetChild(1).rotation, customizationParent.GetChild(1));
        }

        if (selectedSkin.gameobjHand != null)
        {
            Instantiate(selectedSkin.gameobjHand, customizationParent.GetChild(2).position, customizationParent.GetChild(2).rotation, customizationParent.GetChild(2));
        }

        if (selectedSkin.gameobjBack != null)
        {
            Instantiate(selectedSkin.gameobjBack, customizationParent.GetChild(3).position, customizationParent.GetChild(3).rotation, customizationParent.GetChild(3));
        }

        if (selectedSkin.gameobjFX != null)
        {
            Instantiate(selectedSkin.gameobjFX, customizationParent.GetChild(4).position, customizationParent.GetChild(4).rotation, customizationParent.GetChild(4));
        }
    }

    /// <summary>
    /// Opens the picker. Listings are spawned on a timer rather than all at once, and the carousel
    /// is enabled only after the last one.
    /// </summary>
    public void DisplayCharacterSkinOptions()
    {
        // Drops any listing spawns or carousel enabling still pending from an earlier opening.
        CancelInvoke();

        // Any remnants of the last use are cleared
        ClearDisplayedOptions();

        bCanEscape = false;

        gObjPreventEscape.SetActive(true);

        iLastDisplayedCharacter = charSelect.iSelectedCharacterPointer;

        iSelectedSkinPointer = iSelectedSkin;
        iPreviousSelectedSkinPointer = iSelectedSkinPointer;
        // Spawning starts iItemDestroyThreshold skins to the left of the selection.
        // CreateCharacterSkinListing advances this pointer once per call.
        iSkinListingPointer = iSelectedSkinPointer - iItemDestroyThreshold;

        if (iSelectedSkinPointer < iItemDestroyThreshold)
        {
            iDisplayedSkinFocus = iSelectedSkinPointer;
        }
        else
        {
            iDisplayedSkinFocus = iItemDestroyThreshold;
        }

        // The in-world player is frozen and lifted 0.5 units while the picker is open.
        if (Player_Movement.instance != null)
        {
            Player_Movement.instance.enabled = false;

            Player_Movement.instance.transform.parent.Translate(0, 0.5f, 0);
        }

        // With 7 items, the spawns run at 0, 0.04, … 0.24 seconds.
        for (int i = 0; i < iQuantityOfItemsDisplayed; i++)
        {
            Invoke("CreateCharacterSkinListing", i / 25.0f);
        }

        // With 7 items, this runs at 0.28 seconds, after the last spawn. It also lifts the escape
        // block.
        Invoke("EnableSlideCarousel", iQuantityOfItemsDisplayed / 25.0f);

        gameobjCancelButton.SetActive(true);

        // If the selected skin is locked, disable the select button until it's returned in the listings to its selected position
        if (bUnlockedSkins[iSelectedSkinPointer] == false && InAppPurchase.instance.bUnlockEverything == false)
        {
            gameobjSelectButton.SetActive(false);
        }
        else
        {
            gameobjSelectButton.SetActive(true);
        }

        textSelectionName.text = objAvailableSkins[iSelectedSkinPointer].strPresentedName;

        iIterator = 0;

        // Set last, after the pointers and the list are ready for Update to read.
        bAllowUpdates = true;

        TutorialManager.instance.CheckTutorialSkinSelect();
    }

    /// <summary>
    /// Target of the timed Invoke in DisplayCharacterSkinOptions.
    /// </summary>
    void EnableSlideCarousel()
    {
        attachedSlideCarousel.enabled = true;

        AllowEscape();
    }

    /// <summary>
    /// Tears the picker down. It is safe to call while closed, and DisplayCharacterSkinOptions
    /// calls it first to clear anything left over.
    /// </summary>
    public void ClearDisplayedOptions()
    {
        bAllowUpdates = false;

        // Cancels every pending Invoke on this component, so a half-built row stops growing.
        CancelInvoke();

        lstDisplayedCustomisations.Clear();

        // Destroy is deferred to the end of the frame, so the child count stays stable while this
        // loop walks it.
        for (int i = 0; i < transformUICanvas.GetChild(0).childCount; i++)
        {
            Destroy(transformUICanvas.GetChild(0).GetChild(i).gameObject);
        }

        iIterator = 0;

        iPreviousSkinPointer = 0;
        iSkinListingPointer = 0;

        // This default is immediately replaced by the value computed from the selected pointer
        // below.
        iDisplayedSkinFocus = 3;

        // An unconfirmed toggle change is discarded. SelectCharacterSkinOption updates
        // bLastRandomiseSkin first, so a confirmed change survives this step.
        bRandomiseSkin = bLastRandomiseSkin;

        toggleRandomiseSkin.isOn = bRandomiseSkin;

        if (iSelectedSkinPointer < iItemDestroyThreshold)
        {
            iDisplayedSkinFocus = iSelectedSkinPointer;
        }
        else
        {
            iDisplayedSkinFocus = iItemDestroyThreshold;
        }

        gameobjCancelButton.SetActive(false);

        gameobjSelectButton.SetActive(false);

        attachedSlideCarousel.enabled = false;
    }

    /// <summary>
    /// Commits the skin under the centre and writes it to save data before closing the picker.
    /// </summary>
    public void SelectCharacterSkinOption()
    {
        iSelectedSkin = iSelectedSkinPointer;

        selectedSkin = objAvailableSkins[iSelectedSkin];

        strSelectedSkin = selectedSkin.name;

        SetCharacterCustomizations();

        // Must happen before ClearDisplayedOptions, which resets bRandomiseSkin from this field.
        bLastRandomiseSkin = bRandomiseSkin;

        // Stores the string in this component's save slot. SaveManager.WriteAll then writes it
        // out.
        Save();

        SaveManager.instance.WriteAll();

        CancelInvoke("CreateCharacterSkinListing");

        ClearDisplayedOptions();
    }

    /// <summary>
    /// Selects a skin by loading its asset by name rather than through objAvailableSkins. The asset
    /// name is expected to be the index as three digits.
    /// </summary>
    public void ChangeCharacterSkinOption(int iSkin)
    {
        iSelectedSkin = iSkin;

        // 1000 is added and the first digit is removed to zero-pad the index. For example, 7
        // becomes "1007" and then "007". This gives three digits for indices 0 to 999.
        strSelectedSkin = (1000 + iSkin).ToString();

        strSelectedSkin = strSelectedSkin.Remove(0, 1);

        selectedSkin = Resources.Load<CharacterSkin>("Skins/" + strSelectedSkin);

        SetCharacterCustomizations();
    }

    protected override string SetKey()
    {
        return strUniqueIdentifier;
    }

    /// <summary>
    /// Writes "index_name_flags_randomise". Each flag entry is "1" when the skin is unlocked and
    /// empty when it is locked, joined by '-'. For example, unlocks [true, false, true] with skin 2
    /// named "002" give "2_002_1--1_False".
    /// </summary>
    protected override void Save()
    {
        StringBuilder unlockedSkins = new StringBuilder();

        for (int i = 0; i < bUnlockedSkins.Length; i++)
        {
            if (bUnlockedSkins[i])
            {
                unlockedSkins.Append(1);
            }

            unlockedSkins.Append("-");
        }

        // Drops the trailing separator that the loop appends after the last entry.
        unlockedSkins.Remove(unlockedSkins.Length - 1, 1);

        string data = iSelectedSkin + "_" + strSelectedSkin + "_" + unlockedSkins + "_" + bRandomiseSkin;

        saveData.Save(strKey, data);
    }

    /// <summary>
    /// Reads the format written by Save and then applies the resulting skin to the customisation
    /// target. The unlock array is always sized to the skins currently in Resources, whatever the
    /// save holds.
    /// </summary>
    protected override void Load()
    {
        string data = string.Empty;

        bUnlockedSkins = new bool[Resources.LoadAll<CharacterSkin>("Skins").Length];

        if (saveData.Load(strKey, ref data))
        {
            // Field 0 is the index, 1 the skin name, 2 the unlock flags and 3 the randomise
            // setting. The randomise field can be absent.
            string[] splitData = data.Split('_');

            iSelectedSkin = int.Parse(splitData[0]);

            strSelectedSkin = splitData[1];

            // When the save has only three fields, reading field 3 throws. The catch leaves
            // randomise off and keeps bLastRandomiseSkin as it was.
            try
            {
                bRandomiseSkin = false;

                if(bool.TryParse(splitData[3], out bRandomiseSkin))
                {
                    toggleRandomiseSkin.isOn = bRandomiseSkin;

                    bLastRandomiseSkin = bRandomiseSkin;
                }
                else
                {
                    toggleRandomiseSkin.isOn = false ;

                    bLastRandomiseSkin = false;
                }         
            }
            catch
            {
                if (Debug.isDebugBuild)
                {
                    Debug.Log("No skin randomisation settings exist");
                }
            }

            // Empty entries mean locked, and any text means unlocked, mirroring how Save writes
            // them.
            splitData = splitData[2].Split('-');

            // Copies as many entries as both arrays allow. Skins beyond a shorter save stay
            // locked, and surplus saved entries are ignored.
            if (splitData.Length < bUnlockedSkins.Length)
            {
                for (int i = 0; i < splitData.Length; i++)
                {
                    bUnlockedSkins[i] = splitData[i].Length != 0;
                }
            }
            else
            {
                for (int i = 0; i < bUnlockedSkins.Length; i++)
                {
                    bUnlockedSkins[i] = splitData[i].Length != 0;
                }
            }
        }
        else
        {
            // With no save, skin "000" is the starting choice.
            iSelectedSkin = 0;

            strSelectedSkin = "000";
        }

        selectedSkin = Resources.Load<CharacterSkin>("Skins/" + strSelectedSkin);

        if(selectedSkin == null)
        {
            if (Debug.isDebugBuild)
            {
                Debug.LogError("ERROR :: Could not find the saved Customization, attempting alternate solution");
            }

            // Falls back to the first skin asset in "Skins", and resets the index and name to
            // match it.
            selectedSkin = Resources.LoadAll<CharacterSkin>("Skins")[0];

            if (selectedSkin == null)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogError("ERROR (Cont.) :: Alternative Character Customisation load solution failed");
                }
            }
            else
            {
                iSelectedSkin = 0;

                strSelectedSkin = selectedSkin.name;
            }
        }

        SetCharacterCustomizations();
    }

    /// <summary>
    /// Locks every skin and resets the index to 0, then saves straight away.
    /// </summary>
    internal void WipeProgress()
    {
        bUnlockedSkins = new bool[Resources.LoadAll<CharacterSkin>("Skins").Length];

        iSelectedSkin = 0;

        Save();
    }

    /// <summary>
    /// Unlocks every Default skin and locks every Undefined one. Loot skins are locked only when
    /// bFullReset is true and otherwise keep their state. The entry index follows LoadAll order,
    /// which must match bUnlockedSkins.
    /// </summary>
    internal void LoadDefaults(bool bFullReset = false)
    {
        bRandomiseSkin = false;

        bLastRandomiseSkin = false;

        toggleRandomiseSkin.isOn = false;

        CharacterSkin[]customizations = Resources.LoadAll<CharacterSkin>("Skins");

        int iIterations = 0;

        foreach (CharacterSkin iteratedContentSource in customizations)
        {
            if (iteratedContentSource.contentSource == CharacterSkin.ContentSourceOptions.Default)
            {
                bUnlockedSkins[iIterations] = true;
            }
            else if (iteratedContentSource.contentSource == CharacterSkin.ContentSourceOptions.Loot)
            {
                // A partial reset leaves earned Loot unlocks untouched.
                if (bFullReset)
                {
                    bUnlockedSkins[iIterations] = false;
                }
            }
            else if(iteratedContentSource.contentSource == CharacterSkin.ContentSourceOptions.Undefined)
            {
                if (Debug.isDebugBuild)
                {
                    Debug.LogError("ERROR :: Skin source not defined");
                }

                bUnlockedSkins[iIterations] = false;
            }

            iIterations++;
        }
    }

    internal void UnlockPurchasedContent()
    {
    }

    /// <summary>
    /// Records the pointer that the drag is measured from. Update adds the rounded drag offset to
    /// it.
    /// </summary>
    void StartTouch()
    {
        bTouchActive = true;

        bOptionsAreSnapped = false;

        iPreviousSkinPointer = iSelectedSkinPointer;
    }

    /// <summary>
    /// Reached only through EnableSlideCarousel, once the listings have spawned.
    /// </summary>
    void AllowEscape()
    {
        bCanEscape = true;

        gObjPreventEscape.SetActive(false);
    }

    /// <summary>
    /// One timed step of building the row, called once per displayed slot. Each call advances
    /// iSkinListingPointer. Indices before the first or after the last skin are skipped without a
    /// listing, so rows near either end come out shorter.
    /// </summary>
    void CreateCharacterSkinListing()
    {
        if (iSkinListingPointer < 0)
        {
            iSkinListingPointer++;

            return;
        }
        if (iSkinListingPointer >= objAvailableSkins.Length)
        {
            iSkinListingPointer++;

            return;
        }

        // Uses the character recorded when the picker opened, not the live CharacterSelect
        // pointer.
        GameObject gameobjCreatedPreviewSkinListing = Instantiate(charSelect.objAvailableCharacters[iLastDisplayedCharacter].gameobjAvatar, transformUICanvas.position, new Quaternion(), transformUICanvas.GetChild(0));

        // iIterator counts only the listings actually created. Inserting at it therefore keeps the
        // list in skin order with no gaps.
        lstDisplayedCustomisations.Insert(iIterator, gameobjCreatedPreviewSkinListing);

        gameobjCreatedPreviewSkinListing.transform.GetChild(0).GetComponent<Player_Movement>().DeclareCharSelectOption();

        LoadSkinSelectCustomizations(iSkinListingPointer, gameobjCreatedPreviewSkinListing.transform.GetChild(0).GetChild(3));

        // Apply variation to its position based on whether this is before or after the currently selected skin
        if (iSkinListingPointer < iSelectedSkinPointer)
        {
            // Both branches apply the same offset: 10 units per skin from the selection. For
            // example, with selection 1, skin 0 lands at -10 and skin 3 at +20.
            gameobjCreatedPreviewSkinListing.transform.localPosition += (Vector3.right * ((iSkinListingPointer - iSelectedSkinPointer) * 10));
        }
        else
        {
            gameobjCreatedPreviewSkinListing.transform.localPosition += (Vector3.right * ((iSkinListingPointer - iSelectedSkinPointer) * 10));
        }

        gameobjCreatedPreviewSkinListing.transform.Rotate(0, 135, 0);

        if (bUnlockedSkins[iSkinListingPointer] == false && InAppPurchase.instance.bUnlockEverything == false)
        {
            Instantiate(gameobjLockedContent, gameobjCreatedPreviewSkinListing.transform.position, Quaternion.identity, gameobjCreatedPreviewSkinListing.transform);
        }

        gameobjCreatedPreviewSkinListing.transform.GetChild(0).GetComponent<Player_Movement>().PlayCharacterListingSound();

        iIterator++;

        iSkinListingPointer++;
    }

    /// <summary>
    /// Ending the touch lets the next Update snap the listings to the grid.
    /// </summary>
    void ThrowCarousel()
    {
        bTouchActive = false;

        fLastCarouselRelativePos = 0.0f;
    }

    /// <summary>
    /// Replaces the skin list with every CharacterSkin asset under Resources "Skins".
    /// </summary>
    internal void LoadAvailableSkins()
    {
        if (objAvailableSkins.Length > 0)
        {
            objAvailableSkins = new CharacterSkin[0];
        }

        objAvailableSkins = Resources.LoadAll<CharacterSkin>("Skins");
    }

    internal void ClearAvailableCharacterSkins()
    {
        objAvailableSkins = new CharacterSkin[0];
    }

    /// <summary>
    /// Unlocks one skin, saves, and returns its display name. The current selection is stored
    /// first, so UsePreviousSkin can return to it.
    /// </summary>
    internal string UnlockContentAndSave(int iContentToUnlock)
    {
        // The skin selected before the unlock is stored here for UsePreviousSkin to return to.
        iLastSkin = iSelectedSkin;

        bUnlockedSkins[iContentToUnlock] = true;

        Save();

        return objAvailableSkins[iContentToUnlock].strPresentedName;
    }

    /// <summary>
    /// Locks one skin, saves, and returns its display name.
    /// </summary>
    internal string LockContentAndSave(int iContentToLock)
    {
        bUnlockedSkins[iContentToLock] = false;

        Save();

        return objAvailableSkins[iContentToLock].strPresentedName;
    }

    /// <summary>
    /// Moves the pointer back to the skin stored by UnlockContentAndSave.
    /// </summary>
    public void UsePreviousSkin()
    {
        iSelectedSkinPointer = iLastSkin;

        selectedSkin = objAvailableSkins[iSelectedSkin];

        strSelectedSkin = selectedSkin.name;

        // Commits the pointer as the selection, which re-reads selectedSkin and its name from it.
        // It then saves and clears the picker.
        SelectCharacterSkinOption();
    }
}
