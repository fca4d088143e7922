/*
 * Builds the game's whole scene in code at load: managers first, under an inactive root, then
 * cameras, world and maps, cat templates, UI and tuning data, with each builder writing into the
 * managers' fields. Public fields are assigned directly and private ones through Set and Get by
 * reflection. Ui makes each placeholder and stores it in the named field in one step, so later
 * builders can read what earlier ones stored, as BuildShopUI reads the main menu's no-ads button.
 * Templates sit under the inactive prefabHolder. FillAssets then gives blanks to the managers'
 * asset fields still null, and the root is activated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

/// <summary>
/// Creates what the game's scene held: the managers, cameras, UI, maps and cat templates, with their
/// serialized fields set as Unity's loader would (private ones by reflection). Every UI placeholder is
/// named after the field that holds it. Art and sound are blank placeholders.
/// </summary>
public static class Bootstrap
{
    /// <summary>
    /// Public and private instance fields, so one lookup serves any serialized field; a private
    /// field declared on a base class is not found through the derived type.
    /// </summary>
    const BindingFlags fieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    /// <summary>
    /// Length of each blank asset array FillAssets makes: a Sprite[] field x gets six sprites named
    /// x_0 to x_5.
    /// </summary>
    const int assetCount = 6;

    /// <summary>
    /// Inactive parent for the templates (cats, splashes, notification, flying reward), so nothing
    /// under it wakes; each template is itself marked active, so copies placed outside it start
    /// active.
    /// </summary>
    static Transform prefabHolder;

    #region Start
    [RuntimeInitializeOnLoadMethod]
    static void CreateScene()
    {
        // Built under an inactive root and woken at the end, so every Awake sees its fields set.
        GameObject scene = new GameObject("Scene");
        scene.SetActive(false);
        // Made before any builder runs, since Cat, BuildMap and BuildMenuUI parent their templates
        // under it.
        prefabHolder = Make("Prefabs", scene.transform, false).transform;

        // Manager<T> names each object after its type; the AnalyticsManager reference is not kept,
        // as nothing below sets its fields.
        GameManager gm = Manager<GameManager>(scene);
        CatManager cats = Manager<CatManager>(scene);
        ShopManager shop = Manager<ShopManager>(scene);
        DailyMissionManager daily = Manager<DailyMissionManager>(scene);
        AudioManager audio = Manager<AudioManager>(scene);
        PushNotificationManager push = Manager<PushNotificationManager>(scene);
        Manager<AnalyticsManager>(scene);
        AdsController ads = Manager<AdsController>(scene);
        Cheat cheat = Manager<Cheat>(scene);

        // Order matters: BuildShopUI reads _gm.mainMenuNoAdsIAPButton, which BuildMenuUI stores,
        // and builders nest children under fields such as coinBGRT right after Ui has set them.
        BuildCameras(scene.transform, gm);
        BuildWorld(scene.transform, gm, cats);
        BuildCats(cats);
        BuildMenuUI(scene.transform, gm, cats, daily, audio);
        BuildMatchUI(scene.transform, gm);
        BuildShopUI(scene.transform, gm, shop);
        BuildDailyUI(scene.transform, daily);
        BuildOtherUI(scene.transform, ads, cheat);
        SetData(gm, cats, shop, daily, push);

        // Runs after every builder, so only fields left empty on these five managers get blanks;
        // maps and cats got theirs when they were built.
        foreach (Component owner in new Component[] { gm, cats, shop, daily, audio })
        {
            FillAssets(owner);
        }
        scene.SetActive(true);
    }
    #endregion

    #region Helpers
    /// <summary>
    /// A RectTransform has to be given at creation, so UI objects pass _rect. SetParent with false
    /// keeps the new object's zero local position, rotation and unit scale under the parent; the
    /// active state is set after parenting.
    /// </summary>
    static GameObject Make(string _name, Transform _parent, bool _active = true, bool _rect = false)
    {
        GameObject go = _rect ? new GameObject(_name, typeof(RectTransform)) : new GameObject(_name);
        go.transform.SetParent(_parent, false);
        go.SetActive(_active);
        return go;
    }

    static T Add<T>(string _name, Transform _parent, bool _active = true) where T : Component
    {
        return Make(_name, _parent, _active).AddComponent<T>();
    }

    static T Manager<T>(GameObject _scene) where T : Component
    {
        return Add<T>(typeof(T).Name, _scene.transform);
    }

    /// <summary>
    /// A misspelled field makes GetField return null and this line throw NullReferenceException,
    /// and a value of the wrong type makes SetValue throw; either one stops the scene build.
    /// </summary>
    static void Set(object _target, string _field, object _value)
    {
        _target.GetType().GetField(_field, fieldFlags).SetValue(_target, _value);
    }

    /// <summary>
    /// Throws InvalidCastException when the field's value is not a T.
    /// </summary>
    static T Get<T>(object _target, string _field)
    {
        return (T)_target.GetType().GetField(_field, fieldFlags).GetValue(_target);
    }

    /// <summary>
    /// A UI placeholder named after the owner's field, holding a component of the field's type.
    /// </summary>
    static Transform Ui(Component _owner, string _field, Transform _parent, bool _active = true)
    {
        // The stored value follows the field's type: a GameObject field gets the object, a
        // Transform or RectTransform field its transform (a RectTransform, since _rect is true),
        // and any other type a new component of that type, so a Button field gets a Button added.
        // The transform is returned so callers can nest children under it.
        FieldInfo field = _owner.GetType().GetField(_field, fieldFlags);
        GameObject go = Make(_field, _parent, _active, true);
        object value = go;
        if (field.FieldType != typeof(GameObject))
        {
            value = typeof(Transform).IsAssignableFrom(field.FieldType) ? go.transform : go.AddComponent(field.FieldType);
        }
        field.SetValue(_owner, value);
        return go.transform;
    }

    /// <summary>A ButtonPopper with an Animator of its own, as the scene's buttons had.</summary>
    static ButtonPopper Popper(Button _button)
    {
        ButtonPopper popper = _button.gameObject.AddComponent<ButtonPopper>();
        popper.animator = _button.gameObject.AddComponent<Animator>();
        return popper;
    }

    static void Uis(Component _owner, Transform _parent, params string[] _fields)
    {
        foreach (string field in _fields)
        {
            Ui(_owner, field, _parent);
        }
    }

    /// <summary>
    /// The panel starts inactive while its children are active, so they all appear as soon as the
    /// panel is activated.
    /// </summary>
    static Transform Panel(Component _owner, string _field, Transform _parent, params string[] _children)
    {
        Transform panel = Ui(_owner, _field, _parent, false);
        Uis(_owner, panel, _children);
        return panel;
    }

    /// <summary>
    /// The field must be Canvas-typed so that Ui adds the Canvas read here. Disabling the component
    /// rather than the object keeps the canvas and its children findable by GameObject.Find, while
    /// Program.Show treats them as hidden.
    /// </summary>
    static Transform MakeCanvas(Component _owner, string _field, Transform _parent, bool _enabled)
    {
        Transform canvas = Ui(_owner, _field, _parent);
        canvas.GetComponent<Canvas>().enabled = _enabled;
        return canvas;
    }

    /// <summary>
    /// Blank art and sound for the fields still empty; anim-name arrays get as many states as the code plays.
    /// </summary>
    static void FillAssets(object _owner)
    {
        // Only these four asset types, and arrays of them, are filled; a field already set is left
        // alone, and noBGM is skipped.
        Type[] assetTypes = { typeof(Sprite), typeof(AudioClip), typeof(Material), typeof(AnimationClip) };
        foreach (FieldInfo field in _owner.GetType().GetFields(fieldFlags))
        {
            Type type = field.FieldType;
            if (field.GetValue(_owner) != null || field.Name == "noBGM")
            {
                continue;
            }
            if (assetTypes.Contains(type))
            {
                field.SetValue(_owner, Asset(type, field.Name));
            }
            else if (type.IsArray && assetTypes.Contains(type.GetElementType()))
            {
                Array assets = Array.CreateInstance(type.GetElementType(), assetCount);
                for (int i = 0; i < assetCount; i++)
                {
                    assets.SetValue(Asset(type.GetElementType(), field.Name + "_" + i), i);
                }
                field.SetValue(_owner, assets);
            }
            else if (type == typeof(string[]) && field.Name.EndsWith("AnimName"))
            {
                // Each string[] field ending in AnimName gets four names, from its own name plus
                // _0 to _3.
                field.SetValue(_owner, Enumerable.Range(0, 4).Select(i => field.Name + "_" + i).ToArray());
            }
        }
    }

    static UnityEngine.Object Asset(Type _type, string _name)
    {
        // Made with the parameterless constructor and named after its field, so a name in the log
        // points back to the field.
        UnityEngine.Object asset = (UnityEngine.Object)Activator.CreateInstance(_type);
        asset.name = _name;
        return asset;
    }
    #endregion

    #region World
    static void BuildCameras(Transform _scene, GameManager _gm)
    {
        // Only dressingRoomCam starts active. rawImages follows the order of cameras, and each
        // image is named after its camera, e.g. particleCamImage.
        _gm.dressingRoomCam = Add<Camera>("dressingRoomCam", _scene);
        _gm.mainCharacterCam = Add<Camera>("mainCharacterCam", _scene, false);
        _gm.particleCam = Add<Camera>("particleCam", _scene, false);
        _gm.cameras = new[] { _gm.dressingRoomCam, _gm.mainCharacterCam, _gm.particleCam };
        _gm.rawImages = _gm.cameras.Select(c => Add<RawImage>(c.name + "Image", _scene)).ToArray();

        // The game camera looks down on the arena with +Z as screen up.
        _gm.mainCharacterCamDefaultPos = new Vector3(0f, 8f, -8f);
        Transform cam = _gm.mainCharacterCam.transform;
        cam.position = _gm.mainCharacterCamDefaultPos;
        // Pitched 45° down from (0, 8, -8), the view line passes through the origin about 11.3
        // units away.
        cam.rotation = Quaternion.Euler(45f, 0f, 0f);
        _gm.camFollowScriptRef = cam.gameObject.AddComponent<CameraFollow>();
        Set(_gm.camFollowScriptRef, "defaultOffset", new Vector3(0f, 8f, -8f));
        // introOffset (0, 20, -20) is 2.5 times defaultOffset along the same line, so the intro
        // view is farther out at the same angle.
        Set(_gm.camFollowScriptRef, "introOffset", new Vector3(0f, 20f, -20f));
        Set(_gm.camFollowScriptRef, "offsetYIncrement", 0.5f);
        Set(_gm.camFollowScriptRef, "offsetZIncrement", -0.5f);
        // The shake moves a child, so it does not fight the follow.
        Add<CameraShake>("cameraShake", cam);
    }

    static void BuildWorld(Transform _scene, GameManager _gm, CatManager _cats)
    {
        // The dressing room stands far from the arena, so the menu cat touches nothing there.
        Transform dressingRoom = Make("dressingRoom", _scene).transform;
        dressingRoom.position = new Vector3(0f, 0f, -100f);
        Transform menuSpot = Make("mainMenuCatPos", dressingRoom).transform;
        Set(_cats, "mainMenuCatPos", menuSpot);
        _gm.mainCharacterSpawnPoint = Make("mainCharacterSpawnPoint", dressingRoom).transform;
        _gm.skyRenderer = Add<SpriteRenderer>("skyRenderer", dressingRoom);
        _gm.bgRenderer = Add<SpriteRenderer>("bgRenderer", dressingRoom);
        _gm.cloudMR = Add<MeshRenderer>("cloudMR", dressingRoom);
        _gm.waveMR = Add<MeshRenderer>("waveMR", dressingRoom);

        Transform arena = Make("arena", _scene).transform;
        // mapMidPoint sits at the world origin, around which BuildMap places spawn points and
        // walls.
        Set(_gm, "mapMidPoint", Make("mapMidPoint", arena).transform);
        Set(_gm, "matchSurface", arena.gameObject.AddComponent<NavMeshSurface>());
        Set(_gm, "particlePocket", Make("particlePocket", arena).transform);
        Set(_gm, "bulletPocket", Make("bulletPocket", arena).transform);
        Set(_cats, "bumperCatsPocket", Make("bumperCatsPocket", arena).transform);
        // The graveyard is inactive, so anything moved under it is inactive in the hierarchy.
        Set(_cats, "bumperCatsDummyGraveyard", Make("bumperCatsDummyGraveyard", _scene, false).transform);

        List<MapObject> maps = new List<MapObject>();
        // The maps get indices 0 and 1 in this order, the values that mapSequence lists in
        // SetData; the index also names each map's objects.
        foreach (string mapName in new[] { "青草岛", "冰雪岛" })
        {
            maps.Add(BuildMap(mapName, maps.Count, arena, dressingRoom));
        }
        Set(_gm, "mapsAvailable", maps);

        MovementAnalog analog = Add<MovementAnalog>("movementAnalog", _scene, false);
        Set(_gm, "controlRef", analog);
    }

    /// <summary>
    /// A round platform of radius 8: six spawn points around the middle, "Eliminate" walls past the
    /// edge at cat height, and one mushroom pad.
    /// </summary>
    static MapObject BuildMap(string _name, int _index, Transform _arena, Transform _dressingRoom)
    {
        MapObject map = new MapObject();
        // FillAssets takes any object; run on the new map it fills only asset-typed fields, so the
        // references set below are untouched.
        FillAssets(map);
        map.name = _name;
        // The model starts inactive under the arena and the platform inactive in the dressing
        // room.
        map.mapModel = Make("map_" + _index, _arena, false);
        map.platform = Make("platform_" + _index, _dressingRoom, false);
        map.availableSpawnPos = new Transform[6];
        for (int i = 0; i < map.availableSpawnPos.Length; i++)
        {
            // Six points every 60° on a circle of radius 5: spawn_1 is at (cos 60°·5, 0, sin
            // 60°·5) = (2.5, 0, 4.33).
            float angle = i * 60f * Mathf.Deg2Rad;
            map.availableSpawnPos[i] = Make("spawn_" + i, map.mapModel.transform).transform;
            map.availableSpawnPos[i].position = new Vector3((float)Math.Cos(angle) * 5f, 0f, (float)Math.Sin(angle) * 5f);
        }
        Vector3[] wallPositions = { new Vector3(0f, 0f, 9f), new Vector3(0f, 0f, -9f), new Vector3(9f, 0f, 0f), new Vector3(-9f, 0f, 0f) };
        foreach (Vector3 position in wallPositions)
        {
            BoxCollider wall = Add<BoxCollider>("eliminate", map.mapModel.transform);
            wall.gameObject.tag = "Eliminate";
            wall.transform.position = position;
            // Each wall is centred 9 from the middle and is 2 thick, so its inner face stands at
            // 8, the platform's edge. Walls on the z axis run 20 along x and those on the x axis
            // run 20 along z, which closes the corners; a height of 4 centred on y = 0 spans −2 to
            // 2.
            wall.size = position.x == 0f ? new Vector3(20f, 4f, 2f) : new Vector3(2f, 4f, 20f);
        }
        // Off the lines through the middle that the spawn points make.
        GameObject pad = Make("mushroom", map.mapModel.transform);
        pad.tag = "Interactable";
        // At 90° on the circle, between the 60° and 120° spawn lines.
        pad.transform.position = new Vector3(0f, 0f, 3.5f);
        pad.AddComponent<BoxCollider>();
        pad.AddComponent<InteractableBump>();

        // Each map gets its own splash template, kept under prefabHolder and stored as its
        // deathParticle, with playSFXOnEnable set and SFXString SPLASH.
        GameObject splash = Make("splash_" + _index, prefabHolder);
        AudioManagerChild child = splash.AddComponent<AudioManagerChild>();
        child.childAS = splash.AddComponent<AudioSource>();
        child.playSFXOnEnable = true;
        child.SFXString = "SPLASH";
        splash.AddComponent<CameraShakeCaller>();
        map.deathParticle = splash;
        return map;
    }
    #endregion

    #region Cats
    static void BuildCats(CatManager _cats)
    {
        // After the unlock type the arguments run rarity, cost, maxProgress, iapID: CAT_1 unlocks
        // by COIN at cost 300, and CAT_2 by ELIM with maxProgress 3. Both IAP entries carry ids
        // that also appear in SetData's IAPItems.
        BumperCat[] all =
        {
            Cat("CAT_0", "小白", "初始猫咪", BumperCat.UNLOCKTYPE.NONE, 0, 0, 0, ""),
            Cat("CAT_1", "小橘", "用金币解锁", BumperCat.UNLOCKTYPE.COIN, 0, 300, 0, ""),
            Cat("CAT_2", "阿花", "击败3只猫解锁", BumperCat.UNLOCKTYPE.ELIM, 1, 0, 3, ""),
            Cat("CAT_3", "煤球", "赢得1场比赛解锁", BumperCat.UNLOCKTYPE.WIN, 0, 0, 1, ""),
            Cat("CAT_4", "雪球", "玩2天解锁", BumperCat.UNLOCKTYPE.DAY, 1, 0, 2, ""),
            Cat("CAT_5", "大黄", "达到白银解锁", BumperCat.UNLOCKTYPE.RANK, 0, 0, 1, ""),
            Cat("CAT_6", "花卷", "完成3场比赛解锁", BumperCat.UNLOCKTYPE.PLAY, 1, 0, 3, ""),
            Cat("CAT_7", "皇冠猫", "商店购买", BumperCat.UNLOCKTYPE.IAP, 1, 0, 1, "com.lifebelt.crowncat"),
            Cat("BAL_0", "气球猫", "星星礼包", BumperCat.UNLOCKTYPE.IAP, 1, 0, 1, "com.lifebelt.starpack"),
        };
        // Only the first cat starts owned.
        all[0].owned = 1;
        Set(_cats, "allBumperCats", all);
        _cats.activeCatMatColor = Color.white;
        _cats.disableCatMatColor = Color.gray;
    }

    static BumperCat Cat(string _id, string _name, string _description, BumperCat.UNLOCKTYPE _type, int _rarity, int _cost, int _maxProgress, string _iapID)
    {
        GameObject go = Make(_id, prefabHolder);
        go.tag = "BumperCat";
        BumperCat cat = go.AddComponent<BumperCat>();
        cat.id = _id;
        cat.catName = _name;
        cat.unlockDescription = _description;
        cat.unlockType = _type;
        cat.rarity = _rarity;
        cat.cost = _cost;
        cat.maxProgress = _maxProgress;
        cat.iapID = _iapID;
        cat.idleTimerMinMax = new Vector2(1f, 2f);
        cat.bumpTimeMinMax = new Vector2(3f, 6f);

        cat.rigidbodyRef = go.AddComponent<Rigidbody>();
        // Y position and X/Z rotation are frozen, so a cat slides on the floor plane and turns
        // only about the vertical axis.
        cat.rigidbodyRef.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
        cat.bumpers = new[] { go.AddComponent<BoxCollider>() };
        cat.agent = go.AddComponent<NavMeshAgent>();
        cat.bumperCatAnim = go.AddComponent<Animator>();
        cat.catAS = go.AddComponent<AudioSource>();

        // The floating UI is a RectTransform object that starts inactive, with its image and text
        // under it.
        cat.floatingUI = Make("floatingUI", go.transform, false, true);
        cat.floatingUIRT = (RectTransform)cat.floatingUI.transform;
        cat.floatingImage = Add<Image>("floatingImage", cat.floatingUIRT);
        cat.floatingText = Add<Text>("floatingText", cat.floatingUIRT);
        cat.mainCharacterRing = Add<SpriteRenderer>("ring", go.transform, false);
        cat.particleGO = new[] { Make("bumpParticle", go.transform, false) };
        cat.critParticle = Add<ParticleSystem>("critParticle", go.transform);

        MeshRenderer model = Add<MeshRenderer>("model", go.transform);
        // The lerp starts disabled, aimed at the model's renderer, with yellow as its start
        // colour.
        ObjectMaterialLerp lerp = model.gameObject.AddComponent<ObjectMaterialLerp>();
        lerp.objectRenderer = model;
        lerp.startColor = Color.yellow;
        lerp.enabled = false;
        cat.modelRendererRef = new Renderer[] { model };
        cat.modelMaterialLerpRef = new[] { lerp };
        // Runs last, so only asset fields not set above get blanks.
        FillAssets(cat);
        return cat;
    }
    #endregion

    #region UI
    static void BuildMenuUI(Transform _scene, GameManager _gm, CatManager _cats, DailyMissionManager _daily, AudioManager _audio)
    {
        Transform generic = MakeCanvas(_gm, "genericCanvas", _scene, true);
        Uis(_gm, generic, "notificationPocket", "flyingRewardPocket", "transitionAnim", "tutorialAnim", "newbieAnim", "rateAnim", "quitAnim", "videoPlayer");
        foreach (string panel in new[] { "loadingPanel", "transitionPanel", "countdownPanel", "rateUsPanel", "tutorialPanel", "newbiePanel", "whiteFlashPanel", "noAdsWarningPanel", "genericBlockerPanel", "interstitialAdPanel" })
        {
            // These panels start inactive while the generic canvas stays enabled.
            Ui(_gm, panel, generic, false);
        }
        Panel(_gm, "levelUpSequenceUIPanel", generic, "levelUpSequenceCurrentLevelImage", "levelUpSequenceCurrentLevelName");

        Transform menu = MakeCanvas(_gm, "mainMenuCanvas", _scene, true);
        // Canvases are centred on the origin; the counters stand at the top of the 1080 x 1920
        // screen, and the reward icons fly to them in the flyingRewardPocket's frame.
        Ui(_gm, "coinBGRT", menu).localPosition = new Vector3(-300f, 880f, 0f);
        Ui(_gm, "expBGRT", menu).localPosition = new Vector3(300f, 880f, 0f);
        // These read coinBGRT, expBGRT and flyingRewardPocket, so the Ui calls that set those
        // fields must come first.
        Uis(_gm, _gm.coinBGRT, "coinAmountText");
        Uis(_gm, _gm.expBGRT, "expAmountText", "mainMenuExpBar");
        Uis(_gm, _gm.flyingRewardPocket, "coinDestination", "expDestination");
        Uis(_gm, menu, "rankNameText", "mainMenuRankIcon", "nameInputField", "mainMenuName", "startButton", "adGrowthButton", "mainMenuNoAdsIAPButton");
        Ui(_gm, "nameInputFieldEmptyIcon", menu, false);
        // The image is nested inside the button object that the inner Ui call returns.
        Ui(_gm, "getCoinButtonImage", Ui(_gm, "getCoinButton", menu));
        // Popper reads getCoinButton, which Ui has just filled with a Button.
        Popper(_gm.getCoinButton).outsideForce = true;
        Popper(_gm.startButton);
        Ui(_cats, "alertGO", menu, false);
        Transform dailyButton = Ui(_daily, "openDailyUIButton", menu);
        Uis(_daily, dailyButton, "mainMenuTimerText", "openDailyUIButtonAnim");
        Ui(_daily, "alertGO", dailyButton, false);
        Ui(_daily, "inactiveButtonOverlay", dailyButton, false);
        Ui(_audio, "versionText", menu);

        // The audio settings panel sits on the generic canvas, inactive, with its toggles and
        // animation inside.
        Panel(_audio, "audioSettingsUI", generic, "soundToggle", "musicToggle", "audioSettingAnim");
        Transform sound = Make("audioPlayers", _scene).transform;
        Uis(_audio, sound, "audioListener", "bgmPlayer", "stingerPlayer", "sfxPlayer", "loopSFXPlayer");

        // Only the generic and main menu canvases get a CanvasScaler, and _gm.canvases lists those
        // two.
        _gm.canvases = new[] { generic, menu }.Select(c => c.gameObject.AddComponent<CanvasScaler>()).ToArray();

        GameObject noti = Make("notificationPrefab", prefabHolder, true, true);
        NotificationObject notiScript = noti.AddComponent<NotificationObject>();
        Uis(notiScript, noti.transform, "notiText", "notiImage");
        _gm.notificationPrefab = noti;

        GameObject reward = Make("flyingRewardPrefab", prefabHolder, true, true);
        reward.AddComponent<FlyingRewards>().thisRewardImage = reward.AddComponent<Image>();
        _gm.flyingRewardPrefab = reward;
    }

    static void BuildMatchUI(Transform _scene, GameManager _gm)
    {
        // The match canvas starts disabled, so Program.Show hides all of it until its Canvas is
        // enabled.
        Transform match = MakeCanvas(_gm, "matchCanvas", _scene, false);
        Ui(_gm, "killCountText", Ui(_gm, "killCountObj", match));
        Ui(_gm, "killFeedText", match, false);
        Panel(_gm, "saveCatWatchAdPanel", match, "saveCatTimerProgressBar", "saveCatWatchAdPanelAnim");

        // resultPanel starts inactive, and the panels nested in it are inactive too, each with
        // active children.
        Transform result = Panel(_gm, "resultPanel", match, "resultPanelBlackBG", "victoryBG", "victoryFX", "winHeader", "loseHeader", "quitMatchButton");
        Panel(_gm, "rankingBG", result, "rankingImage", "rankingText");
        Panel(_gm, "totalKilledBG", result, "totalKillText");
        Panel(_gm, "expGetBG", result, "expGetText", "expGetTextAnim");
        Panel(_gm, "coinGetBG", result, "coinGetText", "coinGetTextAnim");
        Panel(_gm, "doubleRewardContainer", result, "doubleRewardButton");
        Panel(_gm, "resultEndContainer", result, "resultNoAdsIAPButton");
    }

    /// <summary>
    /// Needs BuildMenuUI first, because adsAndPacksUI takes _gm.mainMenuNoAdsIAPButton beside
    /// buttons that Ui stores below. Their iapType values 1, 2 and 3 equal those of the IAPItems
    /// whose ids end in noads, starpack and allaccess, and both no-ads buttons share 1.
    /// </summary>
    static void BuildShopUI(Transform _scene, GameManager _gm, ShopManager _shop)
    {
        Transform canvas = MakeCanvas(_shop, "shopCanvas", _scene, false);
        // The line-up stands high above the arena, so its scaled cats touch nothing.
        Transform layout = Ui(_shop, "shopLayout", canvas, false);
        layout.position = new Vector3(0f, 1000f, 0f);
        Ui(_shop, "lineUpParent", layout);

        Transform skin = Panel(_shop, "skinPageUI", canvas, "bumperCatNameText", "unlockDescription", "lockedButton", "equipThisButton", "restorePurchaseButton", "panelAnim");
        Ui(_shop, "newSkinGO", skin, false);
        Panel(_shop, "progressBarGO", skin, "unlockProgressBar", "unlockProgressText");
        // Each cost text is nested inside its unlock button.
        Ui(_shop, "unlockWithCoinCostText", Ui(_shop, "unlockWithCoinButton", skin));
        Ui(_shop, "unlockWithIAPCostText", Ui(_shop, "unlockWithIAPButton", skin));
        Ui(_shop, "unlockWithPackCostText", Ui(_shop, "unlockWithPackButton", skin));

        Transform coin = Ui(_shop, "coinPageUI", canvas, false);
        Panel(_shop, "watchAdEarnCoinContainer", coin, "watchAdEarnCoinButton", "watchAdEarnCoinText");
        Panel(_shop, "starPackContainer", coin, "starPackButton", "starPackPriceText");
        Panel(_shop, "allAccessContainer", coin, "allAccessPackButton", "allAccessPriceText");
        Ui(_shop, "removeInterstitialPriceText", Ui(_shop, "removeInterstitialButton", coin));
        Ui(_shop, "watchAdEarnCoinAnimObj", coin, false);

        // ToggleIAPUIObject hides these once their offer is bought.
        Set(_shop, "adsAndPacksUI", new[]
        {
            new ShopManager.IAPUIObj { obj = _gm.mainMenuNoAdsIAPButton.gameObject, iapType = 1 },
            new ShopManager.IAPUIObj { obj = Get<Button>(_shop, "removeInterstitialButton").gameObject, iapType = 1 },
            new ShopManager.IAPUIObj { obj = Get<Button>(_shop, "starPackButton").gameObject, iapType = 2 },
            new ShopManager.IAPUIObj { obj = Get<Button>(_shop, "allAccessPackButton").gameObject, iapType = 3 },
        });
    }

    static void BuildDailyUI(Transform _scene, DailyMissionManager _daily)
    {
        // The canvas starts disabled with dailyMissionUI inactive inside it; each Uis call below
        // nests texts under the container that its inner Ui call returns.
        Transform canvas = MakeCanvas(_daily, "dailyMissionCanvas", _scene, false);
        Transform ui = Ui(_daily, "dailyMissionUI", canvas, false);
        Uis(_daily, Ui(_daily, "dailyMissionDescriptionObj", ui), "dailyMissionDescriptionText");
        Uis(_daily, Ui(_daily, "dailyMissionTimerObj", ui), "dailyMissionTimerText");
        Uis(_daily, Ui(_daily, "dailyMissionPrizeObj", ui), "dailyMissionRewardAmountText", "prizeBoxAnim");
        Uis(_daily, ui, "dailyMissionProgressText", "dailyMissionProgressbar", "glowObj");
        Panel(_daily, "dailyMissionCompletedObj", ui, "openRewardButton", "refreshMissionCompleteButton");
        // The incomplete object stays active while the completed one starts inactive.
        Ui(_daily, "dailyMissionIncompleteObj", ui);
        Uis(_daily, Ui(_daily, "closeDailyButtonContainer", ui), "closeDailyMissionUIButton");
        Panel(_daily, "dailyMissionRewardUI", canvas, "closeRewardButton");
    }

    static void BuildOtherUI(Transform _scene, AdsController _ads, Cheat _cheat)
    {
        // adsCanvas and cheatCanvas are plain RectTransform objects with no Canvas of their own,
        // so Program.Show does not hide what is under them.
        Transform adsCanvas = Make("adsCanvas", _scene, true, true).transform;
        Ui(_ads, "transparentBlocker", adsCanvas, false);
        // The raycaster starts disabled.
        Ui(_ads, "raycaster", adsCanvas).GetComponent<GraphicRaycaster>().enabled = false;

        Transform cheatCanvas = Make("cheatCanvas", _scene, true, true).transform;
        Transform cheatUI = Ui(_cheat, "cheatInterface", cheatCanvas, false);
        Uis(_cheat, cheatUI, "mapModifierInput", "mapProgressInput", "coinModifierInput", "fpsText");
    }
    #endregion

    #region Data
    static void SetData(GameManager _gm, CatManager _cats, ShopManager _shop, DailyMissionManager _daily, PushNotificationManager _push)
    {
        _gm.buildNumber = 1;
        // maxEnemyCount is 5; the lists below hold six names, six colours and six reward rows, and
        // each map has six spawn points.
        _gm.maxEnemyCount = 5;
        _gm.intAdStartAfterMatch = 3;
        Set(_gm, "enemyNames", new List<string> { "小虎", "咪咪", "球球", "豆豆", "毛毛", "乐乐" });
        Set(_gm, "catColor", new List<Color> { Color.red, Color.green, Color.blue, Color.yellow, new Color(1f, 0.5f, 0f), new Color(0.6f, 0.2f, 0.8f) });
        Set(_gm, "enemyFlag", new List<Sprite> { (Sprite)Asset(typeof(Sprite), "flag_0"), (Sprite)Asset(typeof(Sprite), "flag_1") });
        Set(_gm, "adGrowthSize", 3f);
        Set(_gm, "grandPrixReward", 500);
        Set(_gm, "mapSequence", new[] { 0, 1 });
        // Rewards fall row by row, from 120 exp and 100 coins down to 20 and 10.
        Set(_gm, "matchRewardRank", new[]
        {
            new MatchReward { expAmount = 120, coinAmount = 100 },
            new MatchReward { expAmount = 80, coinAmount = 60 },
            new MatchReward { expAmount = 60, coinAmount = 40 },
            new MatchReward { expAmount = 40, coinAmount = 30 },
            new MatchReward { expAmount = 30, coinAmount = 20 },
            new MatchReward { expAmount = 20, coinAmount = 10 },
        });
        // expReq rises 0, 100, 300, 600; each rank's sprite is set just below and named after the
        // rank.
        Set(_gm, "rankDb", new[]
        {
            new PlayerRank { name = "青铜", expReq = 0f, specialAmount = 0 },
            new PlayerRank { name = "白银", expReq = 100f, specialAmount = 1 },
            new PlayerRank { name = "黄金", expReq = 300f, specialAmount = 2 },
            new PlayerRank { name = "钻石", expReq = 600f, specialAmount = 3 },
        });
        foreach (PlayerRank rank in Get<PlayerRank[]>(_gm, "rankDb"))
        {
            rank.rankSprite = (Sprite)Asset(typeof(Sprite), rank.name);
        }
        Set(_gm, "playerNameColorDefault", Color.white);
        Set(_gm, "playerNameColorChanged", Color.yellow);
        Set(_gm, "matchPlayedToShowRateApp", new[] { 2, 4 });

        Set(_shop, "watchAdCoinAmount", 300);
        _shop.rotateDuration = 1f;
        // Five items with iapType 0 to 4; only the last one sets a multiplier.
        Set(_shop, "IAPItems", new[]
        {
            new IAPItem { id = "com.lifebelt.crowncat", iapType = 0, price = "¥6" },
            new IAPItem { id = "com.lifebelt.noads", iapType = 1, price = "¥12" },
            new IAPItem { id = "com.lifebelt.starpack", iapType = 2, price = "¥18" },
            new IAPItem { id = "com.lifebelt.allaccess", iapType = 3, price = "¥68" },
            new IAPItem { id = "com.lifebelt.coinst1", iapType = 4, multiplier = 1000f, price = "¥6" },
        });

        Set(_daily, "coinRewardAmount", 200);
        Set(_daily, "timeCheckerString", " 23:59:59");
        // With no match played yet the fifth mission is given.
        Set(_daily, "allDailyMission", new List<DailyMissionManager.DailyMission>
        {
            Mission("KILL_3", "击败3只猫", DailyMissionManager.MISSIONTYPE.KILLCOUNT, 3),
            Mission("WIN_1", "赢得1场比赛", DailyMissionManager.MISSIONTYPE.MATCHWIN, 1),
            Mission("ROW_2", "连胜2场", DailyMissionManager.MISSIONTYPE.WINROW, 2),
            Mission("BEST_2", "一场比赛击败2只猫", DailyMissionManager.MISSIONTYPE.KILLPERMATCH, 2),
            Mission("PLAY_1", "完成1场比赛", DailyMissionManager.MISSIONTYPE.MATCHCOUNT, 1),
            Mission("CATS_2", "使用2只不同的猫", DailyMissionManager.MISSIONTYPE.CATUSED, 2),
        });

        _push.firstNotiTime = 86400;
        _push.secondNotiTime = 259200;
        _push.thirdNotiTime = 604800;
    }

    static DailyMissionManager.DailyMission Mission(string _id, string _description, DailyMissionManager.MISSIONTYPE _type, int _maxProgress)
    {
        return new DailyMissionManager.DailyMission { missionId = _id, missionDescription = _description, missionType = _type, maxProgress = _maxProgress };
    }
    #endregion
}
