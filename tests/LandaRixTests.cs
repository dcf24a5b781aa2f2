/*
 * Checks what the mod does to the two van items, using xUnit. The tests check that dbLoad adds one
 * Diesel_i6 to each item and keeps its model when called again. They check that Start converts a
 * spawned copy only for chosen save ids and moves the engine's parts onto the model, and that each
 * chosen id gets its own size profile while the database original stays as it was. They also check
 * that ApplySounds takes audio from a named model group. The item database and LandaRix.engine are
 * static and shared by every test, so each test reaches them only through dbLoad and copies made
 * by Spawn.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Diesel = LandaRix.LandaRix.Diesel_i6;

public class LandaRixTests
{
    // Loads the mod and spawns a copy of a database item with this save id, as the example does.
    static Diesel Spawn(GameObject item, int saveId)
    {
        // dbLoad runs before every spawn because xUnit does not fix the order of tests. Calling it
        // again must not add a second Diesel, which the first Fact checks.
        new LandaRix.LandaRix().dbLoad();
        // Every expected profile below is checked with this seed together with the given save id.
        mainscript.M.seed = 7;
        // Start works on this copy, not the database item. The Theory relies on that when it
        // checks that the original's fuel values are unchanged.
        GameObject spawned = Object.Instantiate(item);
        spawned.GetComponentInChildren<tosaveitemscript>().idInSave = saveId;
        Diesel diesel = spawned.GetComponentInChildren<Diesel>();
        // Called by hand because nothing here runs Unity's start-up step for a new object.
        diesel.Start();
        return diesel;
    }

    /// <summary>
    /// Reads the Text under a named child of the model, for example "Litre" gives "12.5L" for save
    /// id 7.
    /// </summary>
    static string Label(Diesel diesel, string node) => diesel.model.transform.Find(node).GetComponentInChildren<Text>().text;

    [Fact]
    public void DbLoad_PutsOneDieselOnTheLooseAndTheVanEngine_Once()
    {
        var mod = new LandaRix.LandaRix();
        mod.dbLoad();
        // The model is kept so that the second dbLoad can be shown to reuse it rather than build a
        // new one.
        GameObject model = LandaRix.LandaRix.engine;
        mod.dbLoad();

        Assert.Same(model, LandaRix.LandaRix.engine);
        Assert.Equal("Diesel_i6", model.name);
        Assert.Single(itemdatabase.d.gbus02engine.GetComponentsInChildren<Diesel>());
        // The van already holds its own copy of the engine, made when the database was built, so
        // the Diesel has to be added to it separately. Single also fails if the repeated dbLoad
        // added a second one.
        Assert.NotNull(Assert.Single(itemdatabase.d.gbus02full.GetComponentsInChildren<Diesel>()).GetComponent<enginescript>());
    }

    [Fact]
    public void Start_ConvertsOnlyChosenSaveIds_AndRebindsToTheModel()
    {
        // Save id 8 is left stock: no model, every renderer still on, and startChance at the
        // field's default of 0.
        Diesel stock = Spawn(itemdatabase.d.gbus02full, 8);
        Assert.Null(stock.model);
        Assert.All(stock.GetComponentsInChildren<MeshRenderer>(), renderer => Assert.True(renderer.enabled));
        Assert.Equal(0f, stock.GetComponent<enginescript>().startChance);

        Diesel diesel = Spawn(itemdatabase.d.gbus02full, 7);
        enginescript engine = diesel.engine;
        Transform model = diesel.model.transform;
        // Once converted, all the stock renderers are hidden and the model hangs under TMove, so
        // it follows the engine's moving part.
        Assert.DoesNotContain(diesel.GetComponentsInChildren<MeshRenderer>(), renderer => renderer.enabled);
        Assert.Same(engine.TMove, model.parent);
        Assert.Same(diesel.transform, engine.T.parent);
        Transform[] capNodes = diesel.GetComponentsInChildren<tankcapscript>().SelectMany(cap => new[] { cap.TCap, cap.TOpen, cap.TClosed }).ToArray();
        Assert.Equal(new[] { "C15Cap1", "C15Cap1Open", "C15Cap1Closed", "C15Cap2", "C15Cap2Open", "C15Cap2Closed", "C15Cap3", "C15Cap3Open", "C15Cap3Closed" }, capNodes.Select(node => node.name));
        Assert.All(capNodes, node => Assert.Same(model, node.parent));
        // Each lid sits on its closed mark, the place UpdCap(false) would put it, after the cap
        // nodes were swapped for the model's.
        Assert.All(diesel.GetComponentsInChildren<tankcapscript>(), cap => Assert.Equal(cap.TClosed.position, cap.transform.position));
        Assert.Equal(new[] { model.Find("FanSpin") }, engine.TRot);
        Assert.False(model.Find("Collider").gameObject.activeSelf);
        // The model's hidden Collider is replaced by a single BlockCollision layerScript that
        // points back at the engine's pickupable.
        layerScript col = Assert.Single(diesel.GetComponent<pickupable>().cols);
        Assert.Same(model.Find("BlockCollision"), col.transform);
        Assert.Same(diesel.GetComponent<pickupable>(), col.p);
        Assert.Equal((0.4f, 600f, 4200f), (engine.startChance, engine.alapRpm, engine.maxRpm));
    }

    /// <summary>
    /// For example, save id 7 gives 12.5L C13, 878 Nm and scale 0.977. The stub's stock maxC of 2
    /// becomes 3.5 and the fluid amount of 1 becomes 1.5.
    /// </summary>
    [Theory]
    [InlineData(24, "9.3L", "C9", 634f, 0.863f, 1.5f, 1.25f)]
    [InlineData(7, "12.5L", "C13", 878f, 0.977f, 1.75f, 1.5f)]
    [InlineData(1, "15.2L", "C15", 979f, 1.09f, 2f, 1.75f)]
    [InlineData(60, "18.1L", "C18", 1368f, 1.204f, 3.5f, 3f)]
    [InlineData(17, "7.2L", "C7", 460f, 0.781f, 1.25f, 1f)]
    public void Start_RetunesOnlyTheSpawnedEngine_BySizeProfile(int saveId, string litre, string id, float maxNm, float scale, float maxCFactor, float fluidFactor)
    {
        fuelconsumption stock = itemdatabase.d.gbus02engine.GetComponent<enginescript>().FuelConsumption;
        (float maxC, float amount) before = (stock.maxC, stock.fluids[0].amount);

        Diesel diesel = Spawn(itemdatabase.d.gbus02engine, saveId);
        fuelconsumption fuel = diesel.engine.FuelConsumption;

        Assert.Equal((litre, id), (Label(diesel, "Litre"), Label(diesel, "ID")));
        Assert.Equal((maxNm, scale), (diesel.engine.maxNm, diesel.transform.localScale.x));
        Assert.Equal((before.maxC * maxCFactor, before.amount * fluidFactor), (fuel.maxC, fuel.fluids[0].amount));
        // The original keeps its values because Instantiate deep-copies the [Serializable]
        // fuelconsumption rather than sharing it.
        Assert.Equal(before, (stock.maxC, stock.fluids[0].amount));
    }

    [Fact]
    public void ApplySounds_HandsTheNamedGroupsSoundsToTheEngine()
    {
        Diesel diesel = Spawn(itemdatabase.d.gbus02engine, 7);
        enginescript engine = diesel.engine;
        AudioSource motor = engine.SMotor, alap = engine.SAlap;

        // An unknown group leaves both sources as they were and sets no start or stop clip.
        diesel.ApplySounds(engine, "NoSuchGroup");
        Assert.Equal(new object[] { motor, alap, null, null }, new object[] { engine.SMotor, engine.SAlap, engine.SStart, engine.SStop });

        diesel.ApplySounds(engine, "Sounds");
        Transform sounds = diesel.model.transform.Find("Sounds");
        AudioSource Source(string name) => sounds.Find(name).GetComponent<AudioSource>();
        // The model's Rev and Idle sources replace SMotor and SAlap but keep the old mixer groups,
        // and the Start and Stop nodes supply the clips.
        Assert.Equal(new object[] { Source("Rev"), motor.outputAudioMixerGroup, Source("Idle"), alap.outputAudioMixerGroup, Source("Start").clip, Source("Stop").clip },
            new object[] { engine.SMotor, engine.SMotor.outputAudioMixerGroup, engine.SAlap, engine.SAlap.outputAudioMixerGroup, engine.SStart, engine.SStop });
    }
}
