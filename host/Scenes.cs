// The host's scenes. Scenes are not written as files: each is the list of the project's scripts that
// the code expects there, one GameObject each, in the order their Awake runs. A script's empty
// fields are filled as the scene would fill them: the scene's own object of that type, else a blank
// placeholder named "<Script>.<field>"; data arrays get their plainest working values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

public static partial class Host
{
    static readonly Type[] MenuScene = { typeof(TextHolder), typeof(LanguageChooser), typeof(introCode), typeof(CanvasRatioChangerMainScreen), typeof(Menu) };

    static readonly Type[] GameScene =
    {
        typeof(CurveManager), typeof(WarningMaker), typeof(SteamSupport), typeof(DataStorage), typeof(GUI_Tycoon), typeof(dataDisplay),
        typeof(minimapScript), typeof(RailMaster), typeof(RoadMaster), typeof(MyMovementTycoon), typeof(PlayList), typeof(GameTextSync),
        typeof(terrainColorisator), typeof(CloudSpawner), typeof(CanvasSelector), typeof(CanvasRatioChanger),
        typeof(StationCanvasManager), typeof(BusStationPreview), typeof(TruckDepotCanvas), typeof(AirFieldCanvas), typeof(airdocksCanvas),
        typeof(TrainCanvas), typeof(BusCanvas), typeof(TruckCanvas), typeof(PlaneCanvas), typeof(airshipCanvas), typeof(WarehousePreview), typeof(GameManager)
    };

    // Panels that the game shows when asked; they start hidden.
    static readonly Type[] Panels =
    {
        typeof(dataDisplay), typeof(StationCanvasManager), typeof(BusStationPreview), typeof(TruckDepotCanvas), typeof(AirFieldCanvas),
        typeof(airdocksCanvas), typeof(TrainCanvas), typeof(BusCanvas), typeof(TruckCanvas), typeof(PlaneCanvas), typeof(airshipCanvas),
        typeof(WarehousePreview)
    };

    static readonly Type[] CustomMapScripts = { typeof(CustomMap), typeof(TerrainPlasticer) };

    // Fields that the code hands to Instantiate: their placeholders are prefabs, which don't run.
    static readonly HashSet<string> Prefabs = new HashSet<string>(("BoxesCarrierPrefab BricksCarrierPrefab BusA BusB BusC CoalCarrierPrefab Curve CurveRot " +
        "ExplosionCars ForrestBase LocoA LocoB LocoC LocoD OilCarrierPrefab Quarter Sikana SikanaRot SingleRail SingleRailDiagonal Star Tcross " +
        "TrainStation Trees VagoonPeople VagoonPeople2 VagoonResource WoodCarrierPrefab XCross advanced airport airshipDocksPrefab airshipPrefab " +
        "apartmens busStop cityPrefab clouds curve depot explosion extraSmallCurve extraSmallCurveI extraSmallCurveIRot extraSmallCurveRot " +
        "factory fullPrefab hirises houses imageOnMinimap junctionSwitchesCasual junctionSwitchesCurve junctionSwitchesCurveRot " +
        "junctionSwitchesDiagonal junctionSwitchesSmallCurveA junctionSwitchesSmallCurveB junctionSwitchesSmallCurveRotA junctionSwitchesSmallCurveRotB " +
        "mountainPrefabs plane1 plane2 planeRow prefab railRampPrefab railSteelPrefab railStonePrefab railTunelPrefab regularCarPrefabs roadPrefab " +
        "roadRampPrefab roadSteelPrefab roadStonePrefab scycrapers selectedPrefab shortDoublePrefab shortPrefab smallCurve smallCurveI " +
        "smallCurveIRot smallCurveRot straightDiagonal trainRow truckA truckB truckC warehouse bricksFactory woodFactory petrolFactory " +
        "containerFactory weirdFactory particle").Split(' '));

    // Fields that share a prefab's name but hold the scene's own objects: a city's airfield, the panels' buttons, a
    // preview's models, the depot a road serves.
    static readonly HashSet<string> NotPrefabs = new HashSet<string>(("CityScript.airport BusStationPreview.BusA BusStationPreview.BusB " +
        "BusStationPreview.BusC TruckDepotCanvas.BusA TruckDepotCanvas.BusB TruckDepotCanvas.BusC PreviewDiagonalRails.smallCurve " +
        "PreviewDiagonalRails.straightDiagonal previewStraightRails.straightDiagonal RoadScript.depot").Split(' '));

    // The project's scripts that a prefab or a preview holds from the start, read from what the code asks its clones
    // for and from what their own Start or Update must do once they are placed (a bridge's rail or road, on a child: Data).
    static readonly Dictionary<string, Type[]> Holds = new (string fields, Type script)[]
    {
        ("SingleRail SingleRailDiagonal", typeof(railScript_Tycoon)), ("railTunelPrefab roadTunelPrefab", typeof(TunnelScript)),
        ("railSteelPrefab railStonePrefab railRampPrefab roadSteelPrefab roadStonePrefab roadRampPrefab", typeof(BridgeScript)),
        ("junctionSwitchesCasual junctionSwitchesDiagonal junctionSwitchesCurve junctionSwitchesCurveRot junctionSwitchesSmallCurveA " +
            "junctionSwitchesSmallCurveRotA junctionSwitchesSmallCurveB junctionSwitchesSmallCurveRotB", typeof(railSwitch)),
        ("roadPrefab", typeof(RoadScript)), ("TrainStation", typeof(StationScript)), ("busStop", typeof(BusStation)),
        ("depot", typeof(TruckDepot)), ("airport", typeof(AirPort)), ("airshipDocksPrefab", typeof(AirshipDockyard)),
        ("LocoA LocoB LocoC LocoD", typeof(TrainScript)), ("VagoonPeople VagoonPeople2 VagoonResource", typeof(VagoonScript)),
        ("BusA BusB BusC", typeof(BusScript)), ("truckA truckB truckC", typeof(TruckScript)), ("regularCarPrefabs", typeof(npcCar)),
        ("plane1 plane2", typeof(AirPlane)), ("airshipPrefab", typeof(airship)), ("explosion ExplosionCars", typeof(Explosion)),
        ("particle", typeof(MyParticle)), ("Quarter", typeof(TesterScript)), ("warehouse", typeof(WareHouse)),
        ("bricksFactory woodFactory petrolFactory containerFactory weirdFactory", typeof(Factory)), ("ForrestBase", typeof(Forrest)),
        ("TrainStationPreview", typeof(TRainStationPreview)), ("busStopPrev", typeof(BusStationPreviewScript)),
        ("depotPreview", typeof(DepotScriptPreview)), ("airportPrev airshipDocksPreview", typeof(PlaneStation)),
        ("railTunelPreview roadTunelPreview", typeof(TunnelPreview)),
        ("railSteelPrev railStonePrev railRampPrev roadSteelPrev roadStonePrev roadRampPrev", typeof(BridgePreview)),
        ("SingleRailPrev", typeof(previewStraightRails)), ("SingleRailDiagonalPrev", typeof(PreviewDiagonalRails)),
        ("treesPreview", typeof(buildTreePreview))
    }.SelectMany(h => h.fields.Split(' ').Select(f => (f, h.script))).GroupBy(h => h.f).ToDictionary(g => g.Key, g => g.Select(h => h.script).ToArray());

    static readonly Dictionary<Type, Type> Concrete = new Dictionary<Type, Type>
    {
        { typeof(Graphic), typeof(Image) }, { typeof(Selectable), typeof(Button) }, { typeof(Renderer), typeof(MeshRenderer) },
        { typeof(Collider), typeof(BoxCollider) }, { typeof(Texture), typeof(Texture2D) }, { typeof(Component), typeof(Transform) },
        { typeof(UnityEngine.Object), typeof(GameObject) }, { typeof(Behaviour), typeof(MonoBehaviour) }
    };

    // The scene's own scripts, by which a field of their type is filled.
    static List<Component> sceneScripts = new List<Component>();
    static readonly Dictionary<string, UnityEngine.Object> madePrefabs = new Dictionary<string, UnityEngine.Object>();

    static void Build(int index)
    {
        IEnumerable<Type> scripts = index == 0 ? MenuScene : index == 2 ? CustomMapScripts.Concat(GameScene) : GameScene;
        sceneScripts = scripts.Select(t => new GameObject(t.Name).AddComponent<RectTransform>().gameObject.AddComponent(t)).ToList();
        foreach (Component panel in sceneScripts.Where(s => Panels.Contains(s.GetType()))) panel.gameObject.SetActive(false);
        if (TextHolder.instance) sceneScripts.Add(TextHolder.instance);
        if (index > 0)
        {
            // The player's camera is the object that MyMovementTycoon moves; it starts above the
            // home town, looking down at it.
            Component mover = sceneScripts.First(s => s is MyMovementTycoon);
            mover.transform.position = new Vector3(0f, 10f, -10f);
            mover.transform.eulerAngles = new Vector3(45f, 0f, 0f);
            sceneScripts.Add(mover.gameObject.AddComponent<Camera>());
        }
        madePrefabs.Clear();
        foreach (Component script in sceneScripts.ToList()) Fill(script);
    }

    static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

    static FieldInfo[] Fields(Type type) => fields.TryGetValue(type, out FieldInfo[] f) ? f : fields[type] = SceneFields(type).ToArray();

    static IEnumerable<FieldInfo> SceneFields(Type type)
    {
        for (Type t = type; t != null && t.Assembly == typeof(GameManager).Assembly; t = t.BaseType)
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(HideInInspector))) yield return f;
    }

    static void Fill(Component script)
    {
        Component outer = filling;
        filling = script;
        foreach (FieldInfo f in Fields(script.GetType()))
        {
            object value = f.GetValue(script);
            object filled = Value(f.FieldType, value, script.GetType().Name + "." + f.Name, f.Name);
            if (!ReferenceEquals(filled, value)) f.SetValue(script, filled);
        }
        Data(script);
        filling = outer;
    }

    // What a scene would hold in a field of this type: Unity leaves no serialized field null.
    static object Value(Type t, object value, string name, string field)
    {
        if (typeof(UnityEngine.Object).IsAssignableFrom(t))
            return value as UnityEngine.Object != null ? value : Blank(t, name, field);
        if (value != null || t == typeof(object)) return value;
        if (t == typeof(string)) return "";
        if (t.IsArray)
        {
            Type e = t.GetElementType();
            int n = Placeheld(e, name) ? 8 : 0;
            Array a = Array.CreateInstance(e, n);
            for (int i = 0; i < n; i++) a.SetValue(Blank(e, name + "[" + i + "]", field), i);
            return a;
        }
        if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
        {
            Type e = t.GetGenericArguments()[0];
            var list = (IList)Activator.CreateInstance(t);
            if (Placeheld(e, name))
                for (int i = 0; i < 8; i++) list.Add(Blank(e, name + "[" + i + "]", field));
            return list;
        }
        if (t.IsSerializable && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t) && !t.IsInterface && t.GetConstructor(Type.EmptyTypes) != null)
            return Activator.CreateInstance(t);
        return null;
    }

    // "Script.field" or "Script.field[i]": whether that field holds a prefab.
    static bool IsPrefab(string name)
    {
        string path = name.Split('[')[0], field = path.Substring(path.LastIndexOf('.') + 1);
        return !NotPrefabs.Contains(path) && (Prefabs.Contains(field) || field.Contains("prefab") || field.Contains("Prefab"));
    }

    // The objects that the game makes and picks as it runs: a field of their type is the scene's own
    // object, or else empty until the game sets it; an object of the scene holds none of them until the
    // game adds it (Engine.Runtime).
    static readonly Type[] Runtime =
    {
        typeof(CityScript), typeof(VehicleScript), typeof(AirPlane), typeof(airship), typeof(TrainScript), typeof(BusScript), typeof(TruckScript),
        typeof(npcCar), typeof(Station), typeof(BusStation), typeof(TruckDepot), typeof(AirPort), typeof(AirshipDockyard), typeof(WareHouse),
        typeof(Factory), typeof(railScript_Tycoon), typeof(RoadScript), typeof(CustomMap), typeof(TerrainPlasticer), typeof(TesterScript), typeof(BuildingScript),
        typeof(BridgeScript), typeof(TunnelScript), typeof(RailJunction), typeof(BusRow), typeof(cityRow), typeof(PlaneRow), typeof(RowTrain)
    };
    static int depth;
    // The script being filled: the objects it holds are its children, as a panel holds its widgets.
    static Component filling;

    // Arrays of the engine's objects, of the scene's widgets and of prefabs are filled with placeholders.
    static bool Placeheld(Type e, string name) =>
        typeof(UnityEngine.Object).IsAssignableFrom(e) && (IsPrefab(name) || !Runtime.Any(r => r.IsAssignableFrom(e)));

    static UnityEngine.Object Blank(Type t, string name, string field)
    {
        if (Concrete.TryGetValue(t, out Type c)) t = c;
        bool prefab = IsPrefab(name);
        if (!typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject))
        {
            var asset = (UnityEngine.Object)Activator.CreateInstance(t, true);
            asset.name = name;
            return asset;
        }
        if (t == typeof(Camera) && sceneScripts.FirstOrDefault(s => s is Camera) is Component camera) return camera;
        if (!prefab && t.Assembly == typeof(GameManager).Assembly)
        {
            Component own = sceneScripts.FirstOrDefault(s => t.IsInstanceOfType(s));
            if (own != null || Runtime.Any(r => r.IsAssignableFrom(t)) || depth > 2) return own;
        }
        string key = t.Name + " " + field + name.Substring(name.LastIndexOf('.') + 1);
        if (prefab && madePrefabs.TryGetValue(key, out UnityEngine.Object p) && p) return p;
        // A scene object named like one of the scene's scripts is that script's object.
        Component named = sceneScripts.FirstOrDefault(s => s.GetType().Name.Equals(field, StringComparison.OrdinalIgnoreCase));
        if (t == typeof(GameObject) && named != null) return named.gameObject;
        GameObject go = Engine.NewPlaceholder(name, prefab);
        if (!prefab && filling != null) go.transform.SetParent(filling.transform, false);
        depth++;
        // A field named like a prefab that holds a scene object (NotPrefabs: a panel's BusA button) holds no prefab's scripts.
        if (Holds.TryGetValue(field, out Type[] holds) && !NotPrefabs.Contains(name.Split('[')[0])) foreach (Type script in holds) go.AddComponent(script);
        UnityEngine.Object made = t == typeof(GameObject) ? go : go.GetComponent(t);
        depth--;
        if (prefab) madePrefabs[key] = made;
        return made;
    }
}
