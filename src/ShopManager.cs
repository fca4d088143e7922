/*
 * Runs the in-game shop: a horizontally scrolling line of character ("cat") clones for the skin
 * page, a coin page of purchasable packs, and the effects of purchases. Initialize must run first:
 * it loads stored purchase ids, clones every cat from CatManager under lineUpParent and fills
 * selectableCatArray and shopCat. Update then turns touch drags into movement of lineUpParent,
 * snaps it to the nearest cat and calls UpdateSpotlightCatInfo, which fills the labels and buttons
 * for the centred cat. Purchases go through BuyIAP or AddPrevPendingIAP into BuyResult, which
 * unlocks cats in both CatManager's data and the shop clones and then saves both stores. Most
 * state is shared with the CatManager, GameManager and AudioManager singletons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ShopManager : MonoBehaviour
{
    [SerializeField]
    private Button restorePurchaseButton;

    [SerializeField]
    private GameObject shopLayout;

    [SerializeField]
    private Canvas shopCanvas;

    [SerializeField]
    private Animator panelAnim;

    /// <summary>
    /// Index 1 is played by CloseShopMenuCorou, so the array needs at least two entries.
    /// </summary>
    [SerializeField]
    private string[] panelAnimName;

    [Header("Skin Page")]
    /// <summary>The index of the shop layer that influences the Input class.</summary>
    public int swipeLayer;

    [SerializeField]
    private GameObject skinPageUI;

    [SerializeField]
    private GameObject newSkinGO;

    [SerializeField]
    private GameObject progressBarGO;

    [SerializeField]
    private Transform lineUpParent;

    [SerializeField]
    private Text bumperCatNameText;

    [SerializeField]
    private Text unlockDescription;

    [SerializeField]
    private Text unlockWithCoinCostText;
    
    [SerializeField]
    private Text unlockWithIAPCostText;
    
    [SerializeField]
    private Text unlockWithPackCostText;
    
    [SerializeField]
    private Text unlockProgressText;

    [SerializeField]
    private Button lockedButton;

    [SerializeField]
    private Button unlockWithCoinButton;
    
    [SerializeField]
    private Button equipThisButton;

    [SerializeField]
    private Button unlockWithIAPButton;
    
    [SerializeField]
    private Button unlockWithPackButton;
    
    [SerializeField]
    private Image unlockProgressBar;

    /// <summary>
    /// watchAdCoinAmount is the coin credit WatchAdEarnCoinCorou grants once the ad delegate fires.
    /// </summary>
    [Header("Coin Page")]
    [SerializeField]
    private int watchAdCoinAmount;

    /// <summary>
    /// Put on GameManager's coin button while the coin page is open; CloseSelectedShopMenu(1)
    /// passes null to ChangeCoinButtonSprite instead.
    /// </summary>
    [SerializeField]
    private Sprite coinButtonSprite;

    [SerializeField]
    private GameObject coinPageUI;

    [SerializeField]
    private GameObject watchAdEarnCoinContainer;
    
    [SerializeField]
    private GameObject starPackContainer;
    
    [SerializeField]
    private GameObject allAccessContainer;

    [SerializeField]
    private GameObject watchAdEarnCoinAnimObj;

    [SerializeField]
    private Button removeInterstitialButton;
    
    [SerializeField]
    private Button watchAdEarnCoinButton;
    
    [SerializeField]
    private Button starPackButton;
    
    [SerializeField]
    private Button allAccessPackButton;
    
    [SerializeField]
    private Text removeInterstitialPriceText;
    
    [SerializeField]
    private Text watchAdEarnCoinText;
    
    [SerializeField]
    private Text starPackPriceText;
    
    [SerializeField]
    private Text allAccessPriceText;

    /// <summary>
    /// Each entry pairs a UI object with an iapType; ToggleIAPUIObject shows or hides the entries
    /// after a purchase.
    /// </summary>
    [Header("IAP UI")]
    [SerializeField]
    private IAPUIObj[] adsAndPacksUI;

    /// <summary>
    /// Product catalogue, searched by exact id in GetIAPItem and AddPrevPendingIAP; the first match
    /// wins.
    /// </summary>
    [Header("IAP Data")]
    [SerializeField]
    private IAPItem[] IAPItems;

    /// <summary>
    /// Multiplier on Time.deltaTime for the scale interpolation in SwipeLeft and SwipeRight while a
    /// finger is moving.
    /// </summary>
    private const int onDragScaleSpeed = 8;
    /// <summary>
    /// During a drag the parent is lerped toward a point 100 units away with factor Time.deltaTime,
    /// so it moves about 100 × deltaTime per frame (about 1.7 units at 60 fps), however far the
    /// finger moved.
    /// </summary>
    private const float moveBy = 100f;

    /// <summary>
    /// Horizontal drag direction; NONE is written straight to the field on release, bypassing the
    /// property.
    /// </summary>
    private enum DIRECTION
    {
        NONE,
        LEFT,
        RIGHT
    }

    /// <summary>
    /// Inspector-serializable pairing used by adsAndPacksUI.
    /// </summary>
    [System.Serializable]
    public class IAPUIObj
    {
        public GameObject obj;
        public int iapType;
    }

    /// <summary>
    /// Set by the first Awake; later copies destroy themselves, so this always refers to the first
    /// live shop.
    /// </summary>
    public static ShopManager instance { get; private set; }

    /// <summary>
    /// currentDirection is the latest drag direction; oldDirection keeps the one before it when the
    /// property changes.
    /// </summary>
    private DIRECTION currentDirection = DIRECTION.NONE;
    private DIRECTION oldDirection = DIRECTION.NONE;
    /// <summary>
    /// The setter raises directionChanged only when a drag reverses between LEFT and RIGHT; the
    /// first move out of NONE does not count, and setting the same value clears the flag.
    /// </summary>
    private DIRECTION CurrentDirection
    {
        get => currentDirection;
        set
        {
            if (currentDirection != value)
            {
                oldDirection = currentDirection;
                currentDirection = value;

                // An old value of NONE means the drag has just started, so no reversal is
                // recorded.
                switch (oldDirection)
                {
                    case DIRECTION.NONE:
                        break;

                    default:
                        directionChanged = true;
                        break;
                }
            }
            else
            {
                directionChanged = false;
            }
        }
    }

    /// <summary>
    /// A second ShopManager destroys its own GameObject and returns before touching instance, so
    /// the first one survives scene loads through DontDestroyOnLoad.
    /// </summary>
    private void Awake()
    {
        if (instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(this.gameObject);
    }

    /// <summary>
    /// Set while more than one finger touches; with fingerTimer it blocks new touch handling for
    /// half a second after such a touch ends.
    /// </summary>
    private bool tooManyFingers = false;
    private bool isDragging = false;
    private bool isScreenTouched = false;
    private bool directionChanged = false;
    private bool canRotate;
    private int touchCount;
    /// <summary>
    /// Ids of recorded purchases, loaded from and saved to PlayerPrefs; Add calls do not check for
    /// duplicates.
    /// </summary>
    private List<string> purchasedIAPId = new List<string>();
    private Touch currentTouch;
    /// <summary>
    /// Index of the cat centred in the line-up; it equals -round(lineUpParent.localPosition.x /
    /// adjacentDistance).
    /// </summary>
    private int currentCatIndex = 0;
    /// <summary>
    /// These three indices are set when a drag starts and tell SwipeLeft and SwipeRight which
    /// clones to grow or shrink; values outside 0..totalCats-1 are skipped there.
    /// </summary>
    private int rightCatIndex;
    private int middleCatIndex;
    private int leftCatIndex;
    private int totalCats = 0;
    private float swipeDistance = 0;
    /// <summary>
    /// Horizontal swipe length divided by Screen.width; e.g. 216 px on a 1080 px screen gives 0.2.
    /// The value is kept after release and steers the snap until the next swipe ends.
    /// </summary>
    private float normalizedSwipeDistance = 0;
    /// <summary>
    /// inlineY and inlineZ hold the parent's starting y and z, captured in Initialize, so every
    /// position write keeps them and only x changes.
    /// </summary>
    private float inlineY = 0;
    private float inlineZ = 0;
    private float spotlightZ = 0;
    /// <summary>
    /// Counts down from 0.5 after a multi-finger touch ends; new touches are ignored while it is
    /// above zero.
    /// </summary>
    private float fingerTimer;
    /// <summary>
    /// Time since the current purchase spin began; Update resets it to zero when the spin ends.
    /// </summary>
    private float rotateTimer;
    private float deceleration;
    private bool resetCatRotation = true;
    private Vector2 firstTouchPosition = Vector2.zero;
    private Vector2 lastTouchPosition = Vector2.zero;

    [Header("Scrolling Variables")]
    /// <summary>Distance between two adjacent characters.</summary>
    [Tooltip("Distance between two adjacent characters.")]
    public int adjacentDistance = 400;

    /// <summary>Default scale of a non-highlighted character 'normally 100 * 100 * 100 i.e. one times actual size'.</summary>
    public Vector3 defaultScale = new Vector3(100f, 100f, 100f);

    /// <summary>Scaling speed of characters between highlighted and non-highlighted states.</summary>
    public int scaleSpeed = 50;

    /// <summary>Scale factor of current highlighted character x times normal scale.</summary>
    [Tooltip("Scale factor of current highlighted character x times normal scale.")]
    public float highlightedScaleFactor = 3f;

    /// <summary>Minimum finger/mouse swipe distance(Normalized between 0 -> 1) across screen width which is to be registered as a swipe.</summary>
    [Tooltip("Minimum finger/mouse swipe distance(Normalized between 0 -> 1) across screen width which is to be registered as a swipe.")]
    public float swipeThreshold = 0.1f;

    /// <summary>Speed of spin of the currently highlighted character.</summary>
    [Tooltip("Speed of spin of the currently highlighted character.")]
    public int rotationSpeed = 50;


    /// <summary>In Seconds-Time taken for your character to do it's cool rotation once.</summary>
    public float rotateDuration;

    /// <summary>
    /// When false, Update ignores new touches but still finishes snapping a touch that had begun;
    /// SetCanSwipe toggles it and closing the skin page clears it.
    /// </summary>
    private bool canSwipe = false;

    /// <summary>
    /// Clone whose id matched CatManager's main-menu cat during Initialize.
    /// </summary>
    private BumperCat currentUsingCat = null;
    /// <summary>
    /// BumperCat on the centred clone, refreshed by UpdateSpotlightCatInfo; the buy and equip
    /// buttons act on it.
    /// </summary>
    private BumperCat spotlightCat = null;
    private BumperCat[] allCatsRef = null;
    /// <summary>
    /// Shop-side BumperCat clones in the same order as CatManager.GetAllBumperCats, kept apart from
    /// CatManager's own records.
    /// </summary>
    private BumperCat[] shopCat = null;

    private IAPItem catIAPData;
    private IAPItem coinPackIAPData;
    private IAPItem starpackIAPData;
    private IAPItem allAccessIAPData;
    
    private Vector3 spotlightPosition;

    /// <summary>
    /// defaultScale times highlightedScaleFactor; with the defaults, 100 × 3 = 300 on each axis.
    /// </summary>
    private Vector3 spotlightScale;

    /// <summary>
    /// Transforms of the clones; element i sits at local x = i × adjacentDistance.
    /// </summary>
    private Transform[] selectableCatArray;

    /// <summary>
    /// Each frame does exactly one of three jobs: play a purchase spin, finish a released swipe
    /// while swiping is disabled, or handle live touches, then release and snap.
    /// </summary>
    private void Update()
    {
        // The spin returns early, so no touch input is handled until it ends.
        if (canRotate)
        {
            rotateTimer += Time.deltaTime;
            // First phase speed: rotationSpeed / (0.35 × rotateDuration); with speed 50 and
            // duration 2 s that is about 71 degrees per second.
            deceleration = rotationSpeed / (rotateDuration * 0.35f);

            // After 0.75 s the speed falls as rotationSpeed / elapsed time, e.g. 50 at 1 s and 25
            // at 2 s.
            if (rotateTimer >= 0.75f)
            {
                deceleration = rotationSpeed / rotateTimer;
            }

            selectableCatArray[currentCatIndex].Rotate(Vector3.up, Time.deltaTime * deceleration);

            // When the duration is reached the clone is set back to the same 155-degree yaw
            // Initialize gave every clone.
            if (rotateTimer >= rotateDuration)
            {
                canRotate = false;
                rotateTimer = 0;
                selectableCatArray[currentCatIndex].localRotation = Quaternion.Euler(0, 155, 0);
            }
            return;
        }

        // A touch begun before swiping was disabled is still released and snapped here, so the
        // line-up never stops between two cats.
        if (!canSwipe)
        {
            if (isScreenTouched)
            {
                if (isDragging)
                {
                    isDragging = false;
                }

                // Written to the field, not the property, so oldDirection and directionChanged
                // keep their last values.
                currentDirection = DIRECTION.NONE;
                // The swipe length is taken once: lastTouchPosition is cleared afterwards, so
                // later frames reuse the stored normalizedSwipeDistance.
                if (lastTouchPosition != Vector2.zero)
                {
                    swipeDistance = lastTouchPosition.x - firstTouchPosition.x;
                    normalizedSwipeDistance = swipeDistance / Screen.width;
                    lastTouchPosition = Vector3.zero;
                }

                // One more scale step in the swipe direction, so the cat coming into view keeps
                // growing as the snap begins.
                if (normalizedSwipeDistance < 0)
                {
                    SwipeLeft();
                }
                else if (normalizedSwipeDistance > 0)
                {
                    SwipeRight();
                }

                // Already on a cat boundary, so nothing moves this frame.
                if (IsCatSelectParentSnapped())
                    return;

                // Offset from the cat boundary toward zero, e.g. x = -530 with distance 400 gives
                // -130.
                int remainder = (int)(lineUpParent.localPosition.x % adjacentDistance);

                // A swipe longer than swipeThreshold moves one cat on instead of back to the
                // nearest one.
                if (normalizedSwipeDistance < -swipeThreshold || normalizedSwipeDistance > swipeThreshold)
                {
                    // A left swipe adds one spacing, a right swipe subtracts one. At x = -530 a
                    // left swipe gives 270 and a target of -800 (cat 2); a right swipe gives -530,
                    // cut back to -130, for a target of -400 (cat 1).
                    remainder += normalizedSwipeDistance > 0 ? -adjacentDistance : normalizedSwipeDistance < 0 ? adjacentDistance : 0;
                    if (Mathf.Abs(remainder) > adjacentDistance)
                    {
                        remainder %= adjacentDistance;
                    }
                }

                // Eases toward x - remainder at 15 × deltaTime per frame; remainder is recomputed
                // from the new position each frame, so the target stays fixed while the gap
                // shrinks.
                lineUpParent.localPosition = Vector3.Lerp(lineUpParent.localPosition, new Vector3(lineUpParent.localPosition.x - remainder, inlineY, inlineZ), Time.deltaTime * 15);

                // The centred clone returns to normal size while moving; it is enlarged again once
                // no touch is active.
                selectableCatArray[currentCatIndex].localScale = Vector3.Lerp(selectableCatArray[currentCatIndex].localScale, defaultScale, Time.deltaTime * scaleSpeed);

                // Snapping ends when the offset is within one unit of a boundary, or when x has
                // passed either end of the line-up.
                if ((remainder >= -1 && remainder <= 1) || (lineUpParent.localPosition.x > 0 || lineUpParent.localPosition.x < (-(totalCats - 1) * adjacentDistance)))
                {
                    if (remainder >= -1 && remainder <= 1)
                    {
                        // Rounds to the exact multiple, e.g. -799 becomes -800.
                        lineUpParent.localPosition = new Vector3(Mathf.RoundToInt(lineUpParent.localPosition.x / adjacentDistance) * adjacentDistance, inlineY, inlineZ);
                    }

                    // Clamp x to the range 0 .. -(totalCats-1) × adjacentDistance; with 5 cats at
                    // 400 that is 0 to -1600.
                    if (lineUpParent.localPosition.x > 0)
                    {
                        lineUpParent.localPosition = new Vector3(0, inlineY, inlineZ);
                    }

                    if (lineUpParent.localPosition.x < -(totalCats - 1) * adjacentDistance)
                    {
                        lineUpParent.localPosition = new Vector3(-(totalCats - 1) * adjacentDistance, inlineY, inlineZ);
                    }

                    isScreenTouched = false;

                    // Cat i sits at x = i × distance under the parent, so a parent at -800 with
                    // spacing 400 centres cat 2.
                    currentCatIndex = -Mathf.RoundToInt(lineUpParent.localPosition.x / adjacentDistance);

                    UpdateSpotlightCatInfo();

                    AudioManager.instance.PlaySkinScrollSFX();
                }
                return;
            }

            // With no touch to finish, the centred clone grows toward spotlightScale.
            if (selectableCatArray != null && selectableCatArray.Length > 0)
            {
                selectableCatArray[currentCatIndex].localScale = Vector3.Lerp(selectableCatArray[currentCatIndex].localScale, spotlightScale, Time.deltaTime * scaleSpeed);
            }
            return;
        }

        // Handles input only when no multi-finger cooldown is running.
        touchCount = Input.touchCount;
        if(touchCount > 0 && fingerTimer <= 0)
        {
            if(touchCount > 1)
            {
                tooManyFingers = true;
            }
            else
            {
                tooManyFingers = false;
            }

            isScreenTouched = true;       
            // Uses the most recently added touch, the last in the list.
            currentTouch = Input.GetTouch(touchCount - 1);     

            // The first frame of a touch records the start point and the neighbour indices; later
            // frames move the line-up.
            if(!isDragging)
            {
                firstTouchPosition = currentTouch.position;
                lastTouchPosition = firstTouchPosition;
                isDragging = true;
                // The neighbours are fixed around the cat that was centred when the drag began.
                InitLeftRightCatIndex();
            }
            else // MOVE
            {
                // On a reversal the neighbour indices are shifted so the enlarged cat changes
                // sides; see UpdateLeftRightItemIndex.
                if(directionChanged)
                {
                    UpdateLeftRightItemIndex();
                }

                // Any sideways movement since the last frame moves the parent a fixed step, not
                // the finger distance.
                if(currentTouch.position.x < lastTouchPosition.x)
                {
                    CurrentDirection = DIRECTION.LEFT;
                    lineUpParent.localPosition = Vector3.Lerp(lineUpParent.localPosition, new Vector3(lineUpParent.localPosition.x - moveBy, inlineY, inlineZ), Time.deltaTime);

                    SwipeLeft();
                }
                else if(currentTouch.position.x > lastTouchPosition.x)
                {
                    CurrentDirection = DIRECTION.RIGHT;
                    lineUpParent.localPosition = Vector3.Lerp(lineUpParent.localPosition, new Vector3(lineUpParent.localPosition.x + moveBy, inlineY, inlineZ), Time.deltaTime);
                    
                    SwipeRight();
                }

                // Stored each frame so the next frame compares against it; on release it pairs
                // with firstTouchPosition for the swipe length.
                lastTouchPosition = currentTouch.position;
            }

            // The cooldown starts only when the multi-finger touch ends; until then fingerTimer
            // stays at zero and touches keep being handled.
            if(tooManyFingers)
            {
                if(currentTouch.phase == TouchPhase.Ended)
                {
                    fingerTimer = 0.5f;
                }
            }
        }
        else if(isScreenTouched)
        {
            // Release path for live swiping: it repeats the snap logic of the disabled branch
            // above but plays no scroll sound on arrival.
            if(isDragging)
            {
                isDragging = false;
            }

            currentDirection = DIRECTION.NONE;
            if(lastTouchPosition != Vector2.zero)
            {
                swipeDistance = lastTouchPosition.x - firstTouchPosition.x;
                normalizedSwipeDistance = swipeDistance / Screen.width;
                lastTouchPosition = Vector3.zero;
            }

            if(normalizedSwipeDistance < 0)
            {
                SwipeLeft();
            }
            else if(normalizedSwipeDistance > 0)
            {
                SwipeRight();
            }

            if (!IsCatSelectParentSnapped())
            {
                // See the worked example above: -530 % 400 = -130.
                int remainder = (int)(lineUpParent.localPosition.x % adjacentDistance);

                if (normalizedSwipeDistance < -swipeThreshold || normalizedSwipeDistance > swipeThreshold)
                {
                    remainder += normalizedSwipeDistance > 0 ? -adjacentDistance : normalizedSwipeDistance < 0 ? adjacentDistance : 0;
                    if(Mathf.Abs(remainder) > adjacentDistance)
                    {
                        remainder %= adjacentDistance;
                    }
                }

                // Same easing as above at 15 × deltaTime.
                lineUpParent.localPosition = Vector3.Lerp(lineUpParent.localPosition, new Vector3(lineUpParent.localPosition.x - remainder, inlineY, inlineZ), Time.deltaTime * 15);

                selectableCatArray[currentCatIndex].localScale = Vector3.Lerp(selectableCatArray[currentCatIndex].localScale, defaultScale, Time.deltaTime * scaleSpeed);

                // The snap finishes within one unit of a boundary or past either end of the
                // line-up.
                if((remainder >= -1 && remainder <= 1) || (lineUpParent.localPosition.x > 0 || lineUpParent.localPosition.x < (-(totalCats - 1) * adjacentDistance)))
                {
                    if(remainder >= -1 && remainder <= 1)
                    {
                        lineUpParent.localPosition = new Vector3(Mathf.RoundToInt(lineUpParent.localPosition.x / adjacentDistance) * adjacentDistance, inlineY, inlineZ);
                    }

                    if(lineUpParent.localPosition.x > 0)
                    {
                        lineUpParent.localPosition = new Vector3(0, inlineY, inlineZ);
                    }

                    if (lineUpParent.localPosition.x < -(totalCats - 1) * adjacentDistance)
                    {
                        lineUpParent.localPosition = new Vector3(-(totalCats - 1) * adjacentDistance, inlineY, inlineZ);
                    }

                    isScreenTouched = false;

                    // Recomputed from the snapped position, so the index always matches the clone
                    // in the centre.
                    currentCatIndex = -Mathf.RoundToInt(lineUpParent.localPosition.x / adjacentDistance);

                    UpdateSpotlightCatInfo();
                }
            }
            else
            {
                // Already aligned, as after a tap: the touch ends, so the spotlight cat is raised again.
                isScreenTouched = false;
            }
        }
        else
        {
            // Idle state: the centred clone eases toward the enlarged spotlight size.
            selectableCatArray[currentCatIndex].localScale = Vector3.Lerp(selectableCatArray[currentCatIndex].localScale, spotlightScale, Time.deltaTime * scaleSpeed);
        }

        // Counts the cooldown down only while tooManyFingers is set, clearing both values when it
        // reaches zero.
        if(tooManyFingers)
        {
            fingerTimer -= Time.deltaTime;
            if(fingerTimer <= 0)
            {
                fingerTimer = 0;
                tooManyFingers = false;
            }
        }
    }

    public bool GetCanSwipe()
    {
        return canSwipe;
    }

    /// <summary>
    /// Turns touch handling in Update on or off; OpenShopMenu does not set it itself.
    /// </summary>
    public void SetCanSwipe(bool _state)
    {
        canSwipe = _state;
    }

    /// <summary>
    /// Order matters: purchase ids are loaded, spotlightScale and the parent's y and z are
    /// captured, then each cat is cloned, because Update and UpdateSpotlightCatInfo read all of
    /// these.
    /// </summary>
    public void Initialize()
    {
        InitIAP();
        LoadData();

        // E.g. defaultScale 100 and factor 3 give 300.
        spotlightScale = defaultScale * highlightedScaleFactor;

        // Only x changes from here on; these keep the starting y and z.
        inlineY = lineUpParent.localPosition.y;
        inlineZ = lineUpParent.localPosition.z;

        //Initialize Skin Page
        allCatsRef = CatManager.instance.GetAllBumperCats();
        // totalCats sets the clamp range and the bounds checks in the swipe helpers.
        totalCats = allCatsRef.Length;

        // Grows or shrinks shopCat to one slot per cat; a null array gets a new one.
        System.Array.Resize(ref shopCat, allCatsRef.Length);

        //Initialize characters on slider
        for (int i = 0; i < allCatsRef.Length; i++)
        {
            // Each cat is cloned, so unlocks shown here must also be written to CatManager's
            // originals to persist.
            GameObject obj = Instantiate(allCatsRef[i].gameObject);
            // Puts the clone and every child object on layer 9.
            SetLayerRecursively(obj, 9);
            Transform goTransform = obj.transform;

            BumperCat catRef = obj.GetComponent<BumperCat>();
            shopCat[i] = catRef;

            goTransform.SetParent(lineUpParent);

            goTransform.localScale = defaultScale;

            // Spaces clones evenly along x (0, 400, 800 ... with the default spacing) and 250
            // units toward the camera side on z.
            goTransform.localPosition = new Vector3(i * adjacentDistance, 0, -250f);

            // Same 155-degree yaw the spin resets to.
            goTransform.localRotation = Quaternion.Euler(0, 155, 0);

            if (catRef != null)
            {
                // Marks the clone of the cat used on the main menu by an exact id comparison.
                if (string.Compare(catRef.id, CatManager.instance.GetMainMenuCat().id) == 0)
                {
                    currentUsingCat = catRef;
                }
            }

            // Created on the first pass, so its length is fixed by totalCats at that moment.
            if (selectableCatArray == null)
            {
                selectableCatArray = new Transform[totalCats];
            }
            selectableCatArray[i] = goTransform;
        }

        // Fills the labels for cat 0, since currentCatIndex starts at zero.
        UpdateSpotlightCatInfo();

        if (totalCats == 0)
        {
            Debug.LogError("No characters found!");
        }
    }

    /// <summary>
    /// Index 0 opens the skin page centred on the first cat; index 1 opens the coin page over
    /// whatever is showing.
    /// </summary>
    public void OpenShopMenu(int _shopIndex)
    {
        shopCanvas.enabled = true;

        switch(_shopIndex)
        {
            // Calls SDK.ShowAD with RECTANGLE_BIG, then hides the main menu and its camera and
            // shows the shop layout.
            case 0: //Skin Page
                SDK.ShowAD(ADType.RECTANGLE_BIG);
                shopLayout.SetActive(true);
                skinPageUI.SetActive(true);
                CatManager.instance.ToggleAlertGO(false);
                
                GameManager.instance.mainMenuCanvas.enabled = false;
                GameManager.instance.dressingRoomCam.gameObject.SetActive(false);

                // Moving the parent back to x = 0 makes cat 0 the centred one.
                lineUpParent.localPosition = new Vector3(0, inlineY, inlineZ);
                isScreenTouched = false;
                // Rounding 0 / adjacentDistance gives index 0.
                currentCatIndex = Mathf.Abs(Mathf.RoundToInt(lineUpParent.localPosition.x / adjacentDistance));
                // Copies ownership and progress from CatManager onto the clones before the
                // spotlight labels are drawn.
                UpdateShopCat();
                UpdateSpotlightCatInfo();
                // Set directly instead of eased, so the centred cat opens at full spotlight size.
                selectableCatArray[currentCatIndex].localScale = spotlightScale;

                GameManager.instance.SetCurrentScene("SKINSHOP");
                break;

            case 1: //Coin Page
                // Runs only if the coin page is not already open, so a repeated call does not
                // restart the pop-in coroutine.
                if (!coinPageUI.activeInHierarchy)
                {
                    GameManager.instance.getCoinButton.interactable = false;
                    GameManager.instance.ToggleCoinButtonAnim(false);
                    GameManager.instance.ChangeCoinButtonSprite(coinButtonSprite);
                    coinPageUI.SetActive(true);

                    // These three lookups also feed ShowCoinPageCorou, which needs all three items
                    // set before it runs.
                    coinPackIAPData = GetIAPItem("com.lifebelt.coinst1");
                    watchAdEarnCoinText.text = coinPackIAPData.GetRealMoneyString();

                    starpackIAPData = GetIAPItem("com.lifebelt.starpack");
                    starPackPriceText.text = starpackIAPData.GetRealMoneyString();

                    allAccessIAPData = GetIAPItem("com.lifebelt.allaccess");
                    allAccessPriceText.text = allAccessIAPData.GetRealMoneyString();
                    StartCoroutine(ShowCoinPageCorou());

                    GameManager.instance.SetCurrentScene("COINSHOP");
                }
                break;
        }
    }

    /// <summary>
    /// Shows the coin-page offers one by one, 0.25 s apart, each with a pop sound; an offer with an
    /// empty price string stays hidden and adds no delay.
    /// </summary>
    IEnumerator ShowCoinPageCorou()
    {
        if (string.IsNullOrEmpty(coinPackIAPData.GetRealMoneyString()))
        {
            watchAdEarnCoinContainer.SetActive(false);
        }
        else
        {
            watchAdEarnCoinContainer.SetActive(true);
            AudioManager.instance.PlayUIPopSFX();
        }

        // The star pack is offered only while the cat with id "BAL_0" is not owned.
        if (CatManager.instance.GetBumperCatWithId("BAL_0").owned <= 0)
        {
            if(string.IsNullOrEmpty(starpackIAPData.GetRealMoneyString()))
            {
                starPackContainer.SetActive(false);
            }
            else
            {
                // This wait happens only when the offer will be shown.
                yield return new WaitForSeconds(.25f);
                starPackContainer.SetActive(true);
                AudioManager.instance.PlayUIPopSFX();
            }
        }
        else
        {
            starPackContainer.SetActive(false);
        }

        // All-access is offered only while GameManager reports it has not been bought.
        if (GameManager.instance.GetAllAccess() <= 0)
        {
            if (string.IsNullOrEmpty(allAccessIAPData.GetRealMoneyString()))
            {
                allAccessContainer.SetActive(false);
            }
            else
            {
                yield return new WaitForSeconds(.25f);
                allAccessContainer.SetActive(true);
                AudioManager.instance.PlayUIPopSFX();
            }
        }
        else
        {
            allAccessContainer.SetActive(false);
        }
    }

    //BUTTON REF
    public void OnCloseShopMenuButton()
    {
        StartCoroutine(CloseShopMenuCorou());
    }

    /// <summary>
    /// The main menu is restored first and the panel plays its closing animation; 0.5 s later the
    /// shop itself is hidden.
    /// </summary>
    IEnumerator CloseShopMenuCorou()
    {
        GameManager.instance.dressingRoomCam.gameObject.SetActive(true);
        GameManager.instance.mainMenuCanvas.enabled = true;
        panelAnim.Play(panelAnimName[1]);

        yield return new WaitForSeconds(.5f);

        // Index 0 also hides the coin page, so one call closes the whole shop.
        CloseSelectedShopMenu(0);
    }

    /// <summary>
    /// Index 0 tears down the entire shop; index 1 closes only the coin page and returns to the
    /// skin page if it is still open.
    /// </summary>
    public void CloseSelectedShopMenu(int _shopIndex)
    {
        switch (_shopIndex)
        {
            case 0: //Skin Page
                // Clearing canSwipe stops touch handling once the shop is closed.
                canSwipe = false;
                skinPageUI.SetActive(false);
                coinPageUI.SetActive(false);
                shopLayout.SetActive(false);
                shopCanvas.enabled = false;
                
                // Removes the alerts marked while viewing new cats, then shows the alert only if
                // any remain.
                CatManager.instance.RemoveStandbyCatAlert();
                if (CatManager.instance.GetCatAlertCount() > 0)
                {
                    CatManager.instance.ToggleAlertGO(true);
                }
                else
                {
                    CatManager.instance.ToggleAlertGO(false);
                }

                GameManager.instance.SetCurrentScene("MAINMENU");
                break;

            case 1: //Coin Page
                watchAdEarnCoinContainer.SetActive(false);
                starPackContainer.SetActive(false);
                allAccessContainer.SetActive(false);

                GameManager.instance.getCoinButton.interactable = true;
                GameManager.instance.ToggleCoinButtonAnim(true);
                GameManager.instance.ChangeCoinButtonSprite(null);
                GameManager.instance.dressingRoomCam.gameObject.SetActive(true);
                GameManager.instance.mainMenuCanvas.enabled = true;

                coinPageUI.SetActive(false);

                // The scene name follows whichever page stays visible.
                if (skinPageUI.activeInHierarchy)
                {
                    GameManager.instance.SetCurrentScene("SKINSHOP");
                }
                else
                {
                    GameManager.instance.SetCurrentScene("MAINMENU");
                }

                break;
        }
    }

    /// <summary>
    /// Reads the BumperCat on the centred clone and sets the name, description, progress bar, price
    /// labels, button states and "new" badge from it.
    /// </summary>
    public void UpdateSpotlightCatInfo()
    {
        //set relevant data texts
        spotlightCat = selectableCatArray[currentCatIndex].gameObject.GetComponent<BumperCat>();
        // Returns null when the cat's iapID is not in IAPItems; then the IAP price labels keep
        // their previous text.
        catIAPData = GetIAPItem(spotlightCat.iapID);

        if (catIAPData != null)
        {
            // The IAP and pack buttons share one price string.
            unlockWithIAPCostText.text = unlockWithPackCostText.text = catIAPData.GetRealMoneyString();
        }

        bumperCatNameText.text = spotlightCat.catName;
        unlockDescription.text = spotlightCat.unlockDescription;

        // A progress bar appears only for locked cats whose unlock type is not NONE, COIN or IAP.
        if (spotlightCat.owned == 0 && spotlightCat.unlockType != BumperCat.UNLOCKTYPE.NONE && spotlightCat.unlockType != BumperCat.UNLOCKTYPE.COIN && spotlightCat.unlockType != BumperCat.UNLOCKTYPE.IAP)
        {
            progressBarGO.gameObject.SetActive(true);
            // E.g. progress 3 of 10 fills 0.3 and reads "3 / 10".
            unlockProgressBar.fillAmount = ((float)spotlightCat.currentProgress / (float)spotlightCat.maxProgress);
            unlockProgressText.text = string.Format("{0} / {1}", spotlightCat.currentProgress, spotlightCat.maxProgress);
        }
        else
        {
            progressBarGO.gameObject.SetActive(false);
        }

        // Hidden first; shown again below only if this cat has an unread alert.
        newSkinGO.SetActive(false);

        //set button states
        if (spotlightCat.owned == 0) //USE THIS STATE IF CAT IS LOCKED
        {
            // Each case leaves one of the five action buttons active.
            switch (spotlightCat.unlockType)
            {
                case BumperCat.UNLOCKTYPE.COIN:
                    unlockWithCoinCostText.text = spotlightCat.cost.ToString();

                    unlockWithCoinButton.gameObject.SetActive(true);
                    lockedButton.gameObject.SetActive(false);
                    equipThisButton.gameObject.SetActive(false);
                    unlockWithPackButton.gameObject.SetActive(false);
                    unlockWithIAPButton.gameObject.SetActive(false);
                    break;

                case BumperCat.UNLOCKTYPE.ELIM:
                case BumperCat.UNLOCKTYPE.WIN:
                case BumperCat.UNLOCKTYPE.DAY:
                case BumperCat.UNLOCKTYPE.RANK:
                case BumperCat.UNLOCKTYPE.PLAY:
                    // A progress unlock that has reached its maximum offers Equip directly.
                    if (spotlightCat.currentProgress < spotlightCat.maxProgress)
                    {
                        unlockWithCoinButton.gameObject.SetActive(false);
                        lockedButton.gameObject.SetActive(true);
                        equipThisButton.gameObject.SetActive(false);
                        unlockWithPackButton.gameObject.SetActive(false);
                        unlockWithIAPButton.gameObject.SetActive(false);

                        if (catIAPData == null)
                        {
                            unlockWithIAPButton.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        unlockWithCoinButton.gameObject.SetActive(false);
                        lockedButton.gameObject.SetActive(false);
                        equipThisButton.gameObject.SetActive(true);
                        unlockWithPackButton.gameObject.SetActive(false);
                        unlockWithIAPButton.gameObject.SetActive(false);
                    }
                    break;

                // IAP cats are sold through the pack button.
                case BumperCat.UNLOCKTYPE.IAP:
                    unlockWithCoinButton.gameObject.SetActive(false);
                    lockedButton.gameObject.SetActive(false);
                    equipThisButton.gameObject.SetActive(false);
                    unlockWithPackButton.gameObject.SetActive(true);
                    unlockWithIAPButton.gameObject.SetActive(false);
                    break;
            }
        }
        else //USE THIS STATE IF CAT IS ALREADY UNLOCKED
        {
            unlockWithCoinButton.gameObject.SetActive(false);
            lockedButton.gameObject.SetActive(false);
            equipThisButton.gameObject.SetActive(true);
            unlockWithPackButton.gameObject.SetActive(false);
            unlockWithIAPButton.gameObject.SetActive(false);
        }

        // An empty price string hides both purchase buttons, whatever the switch above chose.
        if (catIAPData != null)
        {
            if(string.IsNullOrEmpty(catIAPData.GetRealMoneyString()))
            {
                unlockWithIAPButton.gameObject.SetActive(false);
                unlockWithPackButton.gameObject.SetActive(false);
            }
        }

        // Viewing a newly unlocked cat shows the badge and marks its alert for removal when the
        // shop closes.
        if(CatManager.instance.CheckForCatIdInAlert(spotlightCat.id))
        {
            newSkinGO.SetActive(true);
            CatManager.instance.StandbyToRemoveCatAlert(spotlightCat.id);
        }
    }

    /// <summary>
    /// Fixes the neighbours of the cat centred at drag start, e.g. centre 2 gives left 1 and right
    /// 3.
    /// </summary>
    private void InitLeftRightCatIndex()
    {
        leftCatIndex = currentCatIndex - 1;
        rightCatIndex = currentCatIndex + 1;
        middleCatIndex = currentCatIndex;
    }

    /// <summary>
    /// On a reversal to LEFT the right index moves next to the left one (1,3 becomes 1,2); on RIGHT
    /// the left index moves next to the right one. middleCatIndex is set to -1, so the swipe
    /// helpers skip it.
    /// </summary>
    private void UpdateLeftRightItemIndex()
    {
        if(currentDirection == DIRECTION.LEFT)
        {
            rightCatIndex = leftCatIndex + 1;
        }
        else if(currentDirection == DIRECTION.RIGHT)
        {
            leftCatIndex = rightCatIndex - 1;
        }
        middleCatIndex = -1;
    }

    /// <summary>
    /// Finger moving left brings the right neighbour to the centre, so it grows while the left and
    /// middle clones shrink.
    /// </summary>
    private void SwipeLeft()
    {
        if (leftCatIndex >= 0 && leftCatIndex < totalCats)
        {
            selectableCatArray[leftCatIndex].localScale = Vector3.Lerp(selectableCatArray[leftCatIndex].localScale, defaultScale, Time.deltaTime * onDragScaleSpeed);
        }

        if (rightCatIndex >= 0 && rightCatIndex < totalCats)
        {
            selectableCatArray[rightCatIndex].localScale = Vector3.Lerp(selectableCatArray[rightCatIndex].localScale, spotlightScale, Time.deltaTime * onDragScaleSpeed);
        }

        if (middleCatIndex >= 0 && middleCatIndex < totalCats)
        {
            selectableCatArray[middleCatIndex].localScale = Vector3.Lerp(selectableCatArray[middleCatIndex].localScale, defaultScale, Time.deltaTime * onDragScaleSpeed);
        }
    }

    /// <summary>
    /// Mirror of SwipeLeft: the left neighbour grows and the others shrink.
    /// </summary>
    private void SwipeRight()
    {
        if(leftCatIndex >= 0 && leftCatIndex < totalCats)
        {
            selectableCatArray[leftCatIndex].localScale = Vector3.Lerp(selectableCatArray[leftCatIndex].localScale, spotlightScale, Time.deltaTime * onDragScaleSpeed);
        }

        if(rightCatIndex >= 0 && rightCatIndex < totalCats)
        {
            selectableCatArray[rightCatIndex].localScale = Vector3.Lerp(selectableCatArray[rightCatIndex].localScale, defaultScale, Time.deltaTime * onDragScaleSpeed);
        }

        if(middleCatIndex >= 0 && middleCatIndex < totalCats)
        {
            selectableCatArray[middleCatIndex].localScale = Vector3.Lerp(selectableCatArray[middleCatIndex].localScale, defaultScale, Time.deltaTime * onDragScaleSpeed);
        }
    }

    /// <summary>
    /// Turns every clone except the centred one back to the 155-degree yaw and sets
    /// resetCatRotation.
    /// </summary>
    void ResetCat()
    {
        for (int i = 0; i < selectableCatArray.Length; i++)
        {
            if(i != currentCatIndex)
            {
                selectableCatArray[i].localRotation = Quaternion.Euler(0, 155, 0);
            }
        }
        resetCatRotation = true;
    }

    /// <summary>
    /// True only during a touch when x is on an exact multiple of adjacentDistance after rounding,
    /// e.g. -800 with spacing 400.
    /// </summary>
    private bool IsCatSelectParentSnapped()
    {
        return isScreenTouched && Mathf.RoundToInt(lineUpParent.localPosition.x % adjacentDistance) == 0;
    }

    /// <summary>
    /// For every CatManager cat it scans the clones for a matching id, copies progress and
    /// ownership, and tints the clone with the active or disabled colour, then redraws the
    /// spotlight labels.
    /// </summary>
    private void UpdateShopCat()
    {
        for (int i = 0; i < CatManager.instance.GetAllBumperCats().Length; i++)
        {
            BumperCat reference = CatManager.instance.GetAllBumperCats()[i];

            for (int j = 0; j < shopCat.Length; j++)
            {
                if (string.Compare(reference.id, shopCat[j].id) == 0)
                {
                    shopCat[i].currentProgress = reference.currentProgress;
                    shopCat[i].owned = reference.owned;
                    if (shopCat[i].owned > 0)
                    {
                        shopCat[i].ChangeMaterialColor(CatManager.instance.activeCatMatColor);
                    }
                    else
                    {
                        shopCat[i].ChangeMaterialColor(CatManager.instance.disableCatMatColor);
                    }
                }
            }
        }
        UpdateSpotlightCatInfo();
    }

    /// <summary>
    /// Depth-first: sets the layer on the object, then on each child in turn; a null object or
    /// child is skipped.
    /// </summary>
    private void SetLayerRecursively(GameObject obj, int newLayer)
    {
        if (null == obj)
        {
            return;
        }

        obj.layer = newLayer;

        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }

            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

    /// <summary>
    /// The first delegate starts the coin reward coroutine; the second does nothing.
    /// </summary>
    public void OnWatchAdToEarnCoin()
    {
        SDK.GetInstence().ShowADVideo(
            delegate {
                StartCoroutine(WatchAdEarnCoinCorou());
                return;
                },
            delegate{
                    return;
                    }
        );
    }

    /// <summary>
    /// Waits 0.5 s, shows the coin animation for 0.65 s, credits watchAdCoinAmount, then hides the
    /// animation.
    /// </summary>
    IEnumerator WatchAdEarnCoinCorou()
    {
        yield return new WaitForSeconds(.5f);
        watchAdEarnCoinAnimObj.SetActive(true);
        yield return new WaitForSeconds(.65f);
        GameManager.instance.EarnCoin(watchAdCoinAmount);
        watchAdEarnCoinAnimObj.SetActive(false);
    }

    /// <summary>
    /// Same timing as WatchAdEarnCoinCorou but credits the amount passed in.
    /// </summary>
    IEnumerator CoinPackCorou(int _amount)
    {
        yield return new WaitForSeconds(.5f);
        watchAdEarnCoinAnimObj.SetActive(true);
        yield return new WaitForSeconds(.65f);
        GameManager.instance.EarnCoin(_amount);
        watchAdEarnCoinAnimObj.SetActive(false);
    }

    //UI BUTTON REF ONLY
    public void UseThisCat()
    {
        // Saves the choice right away, then closes through the same animated path as the close
        // button.
        CatManager.instance.SetMainMenuCat(spotlightCat.id);

        CatManager.instance.SaveData();

        OnCloseShopMenuButton();
    }

    //UI BUTTON REF ONLY
    public void UnlockThisCatWithCoin()
    {
        // Too few coins: plays the button sound and calls GameManager.VideoCoin; nothing is spent.
        if (GameManager.instance.GetCurrentCoin() < spotlightCat.cost)
        {
            Debug.Log("NOT ENOUGH COINS!");
            AudioManager.instance.PlayButtonSFX();
            GameManager.instance.VideoCoin();
        }
        else
        {
            // Starts the spin in Update, which blocks touch handling until it finishes.
            canRotate = true;

            AudioManager.instance.PlayBuyCatSFX();
            GameManager.instance.UseCoin(spotlightCat.cost);

            // The clone and CatManager's record are both marked owned: the clone updates the
            // display, the record is what CatManager.SaveData stores.
            spotlightCat.owned = 1;
            spotlightCat.ChangeMaterialColor(CatManager.instance.activeCatMatColor);
            spotlightCat.EnableMaterialLerp();

            CatManager.instance.GetBumperCatWithId(spotlightCat.id).owned = 1;

            CatManager.instance.SaveData();

            unlockWithCoinButton.gameObject.SetActive(false);
            lockedButton.gameObject.SetActive(false);
            equipThisButton.gameObject.SetActive(true);
            unlockWithPackButton.gameObject.SetActive(false);
            unlockWithIAPButton.gameObject.SetActive(false);
        }
    }

    //UI BUTTON REF ONLY
    public void UnlockThisCatWithIAP()
    {
        // Does nothing when the spotlight cat's iapID has no catalogue entry.
        IAPItem iapItem = GetIAPItem(spotlightCat.iapID);

        if (iapItem != null)
        {
            BuyIAP(iapItem.id);
        }
    }

    //UI BUTTON REF ONLY
    public void UnlockThisCatWithPack(string _iapId = null)
    {
        // A button may pass a product id; an empty or null one falls back to the spotlight cat's
        // own iapID.
        if(string.IsNullOrEmpty(_iapId))
        {
            _iapId = spotlightCat.iapID;
        }

        IAPItem iapItem = GetIAPItem(_iapId);

        if (iapItem != null)
        {
            BuyIAP(_iapId);
        }
    }

    public void InitIAP()
    {
        foreach (IAPItem iapItem in new List<IAPItem>(IAPItems))
        {
        }
    }

    /// <summary>
    /// Reads the '|'-separated id list from PlayerPrefs "iapinventory"; a missing key gives an
    /// empty string, so the list stays empty.
    /// </summary>
    private void LoadData()
    {
        purchasedIAPId.Clear();

        string stringData = string.Empty;
        stringData = PlayerPrefs.GetString("iapinventory");

        if (stringData == string.Empty)
        {
            Debug.Log("PlayerPrefs for [iapinventory] not found");
            return;
        }

        // RemoveEmptyEntries drops the blank piece a trailing separator leaves.
        string[] raw = stringData.Split(GameManager.spliter_stroke, System.StringSplitOptions.RemoveEmptyEntries);

        for (int i = 0; i < raw.Length; i++)
        {
            purchasedIAPId.Add(raw[i]);
        }
    }

    /// <summary>
    /// Writes every id followed by '|', e.g. ids a and b become "a|b|"; LoadData splits on
    /// GameManager.spliter_stroke, so the two must match for the list to reload.
    /// </summary>
    private void SaveData()
    {
        string dataString = string.Empty;

        for (int i = 0; i < purchasedIAPId.Count; i++)
        {
            dataString += purchasedIAPId[i] + "|";
        }

        PlayerPrefs.SetString("iapinventory", dataString);
    }

    /// <summary>
    /// Linear, case-sensitive search of the stored ids, logging each one it checks.
    /// </summary>
    private bool IsProductPurchased(string _iapId)
    {
        bool found = false;

        for (int i = 0; i < purchasedIAPId.Count; i++)
        {
            Debug.Log(purchasedIAPId[i]);

            if (string.Equals(_iapId, purchasedIAPId[i]))
            {
                Debug.Log("Found " + _iapId);
                found = true;
                break;
            }
        }

        return found;
    }

    /// <summary>
    /// An empty id only runs the callback; an unknown id logs an error and runs the callback; a
    /// known id is applied through BuyResult, which runs the callback after saving.
    /// </summary>
    private void AddPrevPendingIAP(string _productId, System.Action _callback)
    {
        if (_productId == string.Empty)
        {
            if (_callback != null)
            {
                _callback();
            }
            return;
        }

        IAPItem shopItem = null;
        for (int i = 0; i < IAPItems.Length; i++)
        {
            if (string.Equals(IAPItems[i].id, _productId))
            {
                shopItem = IAPItems[i];
                break;
            }
        }

        if (shopItem == null)
        {
            Debug.LogError("Invalid product id " + _productId);
            if (_callback != null)
            {
                _callback();
                return;
            }
        }
        else
        {
            BuyResult(shopItem, true, string.Empty, _callback, false);
        }
    }

    /// <summary>
    /// Applies the item directly as a success; an id not in the catalogue reaches BuyResult as null
    /// and is logged as a failure.
    /// </summary>
    public void BuyIAP(string _iapId)
    {
        IAPItem iapItem = GetIAPItem(_iapId);
        BuyResult(iapItem, true, "", null);
    }

    /// <summary>
    /// Applies the effect of the item by iapType, then saves both purchase ids and cat data and
    /// runs the callback; on failure nothing is saved and the callback is not run.
    /// </summary>
    private void BuyResult(IAPItem _shopItem, bool _success, string _failMsg = "", System.Action _onSavedCB = null, bool _doScreens = true)
    {
        if (_shopItem == null || !_success)
        {
            Debug.Log("Buying failed: " + _failMsg);
        }
        else
        {
            //Apply bought item
            switch (_shopItem.iapType)
            {
                // Owns every cat linked to the product, then marks the spotlight clone owned,
                // starts the spin and shows Equip.
                case 0: //SINGLE CAT
                    foreach (var iapCat in CatManager.instance.GetBumperCatsWithIAP(_shopItem))
                    {
                        iapCat.owned = 1;
                    }

                    if(spotlightCat != null)
                    {
                        canRotate = true;

                        spotlightCat.owned = 1;
                        spotlightCat.ChangeMaterialColor(CatManager.instance.activeCatMatColor);
                        spotlightCat.EnableMaterialLerp();

                        unlockWithCoinButton.gameObject.SetActive(false);
                        lockedButton.gameObject.SetActive(false);
                        equipThisButton.gameObject.SetActive(true);
                        unlockWithPackButton.gameObject.SetActive(false);
                        unlockWithIAPButton.gameObject.SetActive(false);
                    }
                    break;

                // Records the id so RestoreIAPLocally can reapply it.
                case 1: //NO ADS 
                    purchasedIAPId.Add(_shopItem.id);
                    GameManager.instance.SetIntAds(1);
                    ToggleIAPUIObject(_shopItem.iapType, false);
                    break;

                // Unlocks the pack's cats in CatManager; clones are updated only while the skin
                // page is open, otherwise each cat is added as an alert so the badge shows later.
                case 2: //CAT PACK

                    purchasedIAPId.Add(_shopItem.id);

                    BumperCat[] balCatPackCat = CatManager.instance.GetBumperCatsWithIAP(_shopItem);

                    for (int i = 0; i < balCatPackCat.Length; i++)
                    {
                        balCatPackCat[i].owned = 1;

                        if (skinPageUI.activeInHierarchy)
                        {
                            for (int j = 0; j < shopCat.Length; j++)
                            {
                                // Clones are matched by iapID, not by cat id.
                                if (string.Compare(shopCat[j].iapID, balCatPackCat[i].iapID) == 0)
                                {
                                    shopCat[j].owned = 1;
                                    shopCat[j].ChangeMaterialColor(CatManager.instance.activeCatMatColor);
                                    shopCat[j].EnableMaterialLerp();
                                }
                            }
                        }
                        else
                        {
                            CatManager.instance.AddCatToAlert(balCatPackCat[i].id);
                        }
                    }

                    if (skinPageUI.activeInHierarchy)
                    {
                        unlockWithCoinButton.gameObject.SetActive(false);
                        lockedButton.gameObject.SetActive(false);
                        equipThisButton.gameObject.SetActive(true);
                        unlockWithPackButton.gameObject.SetActive(false);
                        unlockWithIAPButton.gameObject.SetActive(false);
                    }

                    // The pack also sets the ads flag to 1, like the type 1 product.
                    GameManager.instance.SetIntAds(1);

                    ToggleIAPUIObject(_shopItem.iapType, false);

                    break;

                // Unlocks every cat, sets the ads and all-access flags, and hides every IAP UI
                // entry.
                case 3: //NO ADS | SHOP - ALLACCESS

                    purchasedIAPId.Add(_shopItem.id);

                    var allCat = CatManager.instance.GetAllBumperCats();

                    for (int i = 0; i < allCat.Length; i++)
                    {
                        allCat[i].owned = 1;

                        if (skinPageUI.activeInHierarchy)
                        {
                            for (int j = 0; j < shopCat.Length; j++)
                            {
                                if (string.Compare(shopCat[j].iapID, allCat[i].iapID) == 0)
                                {
                                    shopCat[j].owned = 1;
                                    shopCat[j].ChangeMaterialColor(CatManager.instance.activeCatMatColor);
                                    shopCat[j].EnableMaterialLerp();
                                }
                            }

                            // Redraws the spotlight panel once the centred cat's record is
                            // reached, so its buttons show it as owned.
                            if (string.Compare(spotlightCat.id, allCat[i].id) == 0)
                            {
                                UpdateSpotlightCatInfo();
                            }
                        }
                        else
                        {
                            CatManager.instance.AddCatToAlert(allCat[i].id);
                        }
                    }

                    GameManager.instance.SetIntAds(1);
                    GameManager.instance.SetAllAccess(1);

                    ToggleIAPUIObject(_shopItem.iapType, false);

                    break;

                // multiplier is cast to int as the coin amount, e.g. 250.0 gives 250; this id is
                // not added to the purchase list.
                case 4: //COIN PACK

                    StartCoroutine(CoinPackCorou((int)_shopItem.multiplier));
                    break;
            }

            // Saved after every successful purchase, before the callback runs.
            SaveData();
            CatManager.instance.SaveData();

            if (_onSavedCB != null)
            {
                _onSavedCB();
            }
        }
    }

    /// <summary>
    /// Returns the first catalogue item whose id equals the argument exactly, or null.
    /// </summary>
    public IAPItem GetIAPItem(string _iapID)
    {
        for (int i = 0; i < IAPItems.Length; i++)
        {
            if (string.Equals(_iapID, IAPItems[i].id))
            {
                return IAPItems[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Type 3 affects every entry whatever its own type; other types affect only the entries with a
    /// matching iapType.
    /// </summary>
    public void ToggleIAPUIObject(int _iapType, bool _state)
    {
        for (int i = 0; i < adsAndPacksUI.Length; i++)
        {
            if (_iapType == 3)
            {
                adsAndPacksUI[i].obj.SetActive(_state);
            }
            else if (adsAndPacksUI[i].iapType == _iapType)
            {
                adsAndPacksUI[i].obj.SetActive(_state);
            }
        }
    }

    /// <summary>
    /// Adds an id without applying its effect and without saving; RestoreIAPLocally applies and
    /// saves.
    /// </summary>
    public void AddIAPToPurchasedList(string _iapId)
    {
        purchasedIAPId.Add(_iapId);
    }

    /// <summary>
    /// Reapplies the effect of every stored id to CatManager and GameManager, without touching the
    /// shop clones or the UI, and then saves both stores.
    /// </summary>
    public void RestoreIAPLocally()
    {
        for (int i = 0; i < purchasedIAPId.Count; i++)
        {
            IAPItem iap = GetIAPItem(purchasedIAPId[i]);

            // Types 0 to 3 mirror BuyResult; any other type is only logged.
            if(iap.iapType == 0)
            {
                foreach (var item in CatManager.instance.GetBumperCatsWithIAP(iap))
                {
                    item.owned = 1;
                }
            }
            else if(iap.iapType == 1) //Ads
            {
                GameManager.instance.SetIntAds(1);
            }
            else if(iap.iapType == 2) // BAL Pack
            {
                foreach (var item in CatManager.instance.GetBumperCatsWithIAP(iap))
                {
                    item.owned = 1;
                }

                GameManager.instance.SetIntAds(1);
            }
            else if(iap.iapType == 3) //AllAccess
            {
                foreach (var item in CatManager.instance.GetAllBumperCats())
                {
                    item.owned = 1;
                }

                GameManager.instance.SetIntAds(1);
                GameManager.instance.SetAllAccess(1);
            }
            else
            {
                Debug.Log("ERROR: THIS IAP DOESNT EXIST!");
            }
        }

        SaveData();
        CatManager.instance.SaveData();
    }
}
