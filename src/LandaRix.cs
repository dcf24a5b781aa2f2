/*
 * Swaps the stock engine of one van for a diesel inline-six model loaded from the mod's asset
 * bundle, on a repeatable subset of instances, and retunes it. At database load the model is read
 * once into the static engine field, and Diesel_i6 is attached to the loose engine and to the
 * engine inside the complete van. In Start, each Diesel_i6 uses its save id to decide whether to
 * convert. If it converts, it hides the old meshes, places a copy of the model under the engine's
 * moving transform, and rebinds the fuel caps, rotors and collision pieces to that copy. It then
 * picks one of five size profiles from the shared engineSpawn list. dbLoad must run before any
 * Start, since Start instantiates the static model.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TLDLoader;

namespace LandaRix
{
    public class LandaRix : Mod
    {
        public override string ID => "LandaRix";
        public override string Name => "LandaRix";
        public override string Author => "Example_Modder";
        public override string Version => "0.5";

        public override bool UseAssetsFolder => true;

        /// <summary>
        /// Stays null until dbLoad fills it, and that null check makes the bundle load and the
        /// component attachment happen only once.
        /// </summary>
        public static GameObject engine = null;
        /// <summary>
        /// Weighted pool for choosing a size: ten entries, where 1 appears three times, 2, 3 and 4
        /// twice each, and 5 once. So the smallest profile comes up 3 times in 10 and the largest 1
        /// time in 10.
        /// </summary>
        public static List<int> engineSpawn = new List<int> { 1,2,3,4,5,
                                                        1,2,3,4,
                                                        1};

        public override bool LoadInDB => true;
        public override void dbLoad()
        {
            if (engine == null)
            {
                engine = LoadAssets.LoadBundle(this, "diesel_i6").LoadAsset<GameObject>("Diesel_i6");

                // Unity copies components when it instantiates, so any copy made from these
                // database objects carries Diesel_i6 and runs its Start.
                itemdatabase.d.gbus02engine.AddComponent<Diesel_i6>(); //Van Hire engine
                // In the complete van the engine sits below the root, so the component goes on the
                // object that owns the enginescript.
                itemdatabase.d.gbus02full.GetComponentInChildren<enginescript>().gameObject.AddComponent<Diesel_i6>(); //Van Hire entire car
            }
        }

        /// <summary>
        /// Blocks a second copy on the same object; a second copy would add another model instance
        /// and apply the multiplicative fuel scaling twice.
        /// </summary>
        [DisallowMultipleComponent]
        public class Diesel_i6 : MonoBehaviour
        {
            public GameObject model;
            /// <summary>
            /// Holds a reference to the same list object as the static pool, not a copy, so a
            /// change to either is seen by both.
            /// </summary>
            public List<int> engineSpawn = LandaRix.engineSpawn;

            public enginescript engine;
            public carscript car;

            /// <summary>
            /// Everything here runs once per instance; running it again would multiply the fuel
            /// figures a second time.
            /// </summary>
            public void Start()
            {
                // Seeded only by the save id, so the same item makes the same choice on every
                // load. Next(0, 4) gives 0 to 3, and a result of 2 or 3 leaves the stock engine
                // untouched, so half the possible values convert; for example, a result of 1
                // carries on.
                int convertRoll = new System.Random(gameObject.GetComponent<tosaveitemscript>().idInSave * 5).Next(0, 4);
                if (convertRoll > 1)
                    return;

                engine = gameObject.GetComponent<enginescript>();
                // Hides every renderer under the engine, including those of caps and other
                // children, since the new model supplies the visuals.
                MeshRenderer[] meshes = engine.GetComponentsInChildren<MeshRenderer>();
                for (int i = 0; i < meshes.Length; i++)
                    meshes[i].enabled = false;

                // Passing false keeps the prefab's transform local to TMove; the next two lines
                // then zero it so the model sits exactly on TMove.
                model = Instantiate(LandaRix.engine, engine.TMove, false);
                model.transform.localPosition = Vector3.zero;
                model.transform.localEulerAngles = Vector3.zero;

                // Reparents T to this object while keeping its world pose, so it no longer moves
                // with its former parent.
                engine.T.transform.SetParent(gameObject.transform, true);

                //Set up caps
                {
                    tankcapscript cap1 = null;
                    tankcapscript cap2 = null;
                    tankcapscript cap3 = null;

                    // A cap is identified by its parent's name containing Cap1, Cap2 or Cap3, and
                    // a later match overwrites an earlier one. All three caps must be found,
                    // because the loop below and the UpdCap calls dereference them.
                    foreach (tankcapscript capScript in engine.gameObject.GetComponentsInChildren<tankcapscript>())
                    {
                        if (capScript.transform.parent.name.Contains("Cap1"))
                            cap1 = capScript;
                        else if (capScript.transform.parent.name.Contains("Cap2"))
                            cap2 = capScript;
                        else if (capScript.transform.parent.name.Contains("Cap3"))
                            cap3 = capScript;
                    }

                    List<Transform> rotors = new List<Transform>();
                    List<layerScript> cols = new List<layerScript>();

                    // Walks this object's whole hierarchy, which now includes the instantiated
                    // model. Exact cap names are tested before the Spin and Collision substring
                    // tests, so a cap node is never also taken as a rotor or collider.
                    foreach (Transform child in gameObject.GetComponentsInChildren<Transform>())
                    {
                        if (child.name == "C15Cap1")
                            cap1.TCap = child;
                        else if (child.name == "C15Cap1Open")
                            cap1.TOpen = child;
                        else if (child.name == "C15Cap1Closed")
                        {
                            cap1.TClosed = child;
                            // Moves the cap script's own object to the model's closed cap point.
                            cap1.transform.position = child.position;
                        }
                        else if (child.name == "C15Cap2")
                            cap2.TCap = child;
                        else if (child.name == "C15Cap2Open")
                            cap2.TOpen = child;
                        else if (child.name == "C15Cap2Closed")
                        {
                            cap2.TClosed = child;
                            cap2.transform.position = child.position;
                        }
                        else if (child.name == "C15Cap3")
                            cap3.TCap = child;
                        else if (child.name == "C15Cap3Open")
                            cap3.TOpen = child;
                        else if (child.name == "C15Cap3Closed")
                        {
                            cap3.TClosed = child;
                            cap3.transform.position = child.position;
                        }


                        //Set up other moving parts
                        else if (child.name.Contains("Spin"))
                            rotors.Add(child);
                        else if (child.name == "Collider")
                            child.gameObject.SetActive(false);
                        else if (child.name.Contains("Collision"))
                        {
                            layerScript addScript = child.gameObject.AddComponent<layerScript>();
                            // FStart runs before p is set; each collision piece is then tied to
                            // this object's pickupable.
                            addScript.FStart();
                            addScript.p = transform.GetComponent<pickupable>();
                            cols.Add(addScript);
                        }
                    }

                    // Both arrays are replaced outright, so only the model's rotors and collision
                    // pieces stay attached; a model with none gives empty arrays.
                    engine.TRot = rotors.ToArray();
                    transform.GetComponent<pickupable>().cols = cols.ToArray();

                    // Refreshes each cap only after its TCap, TOpen and TClosed point at the
                    // model.
                    cap1.UpdCap(false);
                    cap2.UpdCap(false);
                    cap3.UpdCap(false);
                }

                // These values apply to every converted engine, before the size-specific values
                // below.
                engine.startChance = 0.4f;
                engine.alapRpm = 600;
                engine.maxRpm = 4200;

                // Seeded by the save id minus the world seed, so, unlike the earlier draw, the
                // size also depends on the world. The index runs 0 to 9: index 8 reads 4 and
                // selects the 15.2L branch, while index 0, 5 or 9 reads 1 and falls through to the
                // final else.
                int seed = gameObject.GetComponent<tosaveitemscript>().idInSave - mainscript.M.seed;
                int sizeIndex = new System.Random(seed).Next(0, engineSpawn.Count);
                if (engineSpawn[sizeIndex] == 2)
                {
                    transform.localScale = new Vector3(0.863f, 0.863f, 0.863f);
                    // Scales fluid amounts in place on the existing objects, which is why this
                    // must run only once per engine.
                    foreach (mainscript.fluid fluid in engine.FuelConsumption.fluids)
                        fluid.amount *= 1.25f;
                    engine.FuelConsumption.maxC *= 1.5f;
                    engine.OilConsumptionModifier = 3f;
                    engine.maxMotorPitch = 1.5f;
                    engine.minMotorPitch = 0.5f;
                    engine.maxNm = 634;
                    engine.modifier = 3.252f;
                    // Torque climbs from 208 at the 600 idle to the 634 maxNm peak at 2000 rpm and
                    // holds 615 from 2200 to 3000. It falls to 447 at the 4200 maxRpm, drops to 1
                    // one rpm later, then tails off.
                    engine.torqueCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(600f, 208f), new Keyframe(2000f, 634f), new Keyframe(2200f, 615f), new Keyframe(3000f, 615f), new Keyframe(3300f, 596f), new Keyframe(4000f, 466f), new Keyframe(4100f, 466f), new Keyframe(4200f, 447f), new Keyframe(4201f, 1f), new Keyframe(4500f, 1f), new Keyframe(5000f, 0.1f));
                    // Find searches only the model's direct children, so Litre and ID must sit at
                    // its top level.
                    Text txt = model.transform.Find("Litre").GetComponentInChildren<Text>();
                    txt.text = "9.3L";
                    Text id = model.transform.Find("ID").GetComponentInChildren<Text>();
                    id.text = "C9";
                }
                else if (engineSpawn[sizeIndex] == 3)
                {
                    transform.localScale = new Vector3(0.977f, 0.977f, 0.977f);
                    foreach (mainscript.fluid fluid in engine.FuelConsumption.fluids)
                        fluid.amount *= 1.5f;
                    engine.FuelConsumption.maxC *= 1.75f;
                    engine.OilConsumptionModifier = 4f;
                    engine.maxMotorPitch = 1.5f;
                    engine.minMotorPitch = 0.5f;
                    engine.maxNm = 878;
                    engine.modifier = 4.227f;
                    // Same curve shape as the other branches, with the peak moved to this size's
                    // 878 Nm and the plateau at 852.
                    engine.torqueCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(600f, 289f), new Keyframe(2000f, 878f), new Keyframe(2200f, 852f), new Keyframe(3000f, 852f), new Keyframe(3300f, 826f), new Keyframe(4000f, 645f), new Keyframe(4100f, 645f), new Keyframe(4200f, 619f), new Keyframe(4201f, 1f), new Keyframe(4500f, 1f), new Keyframe(5000f, 0.1f));
                    Text txt = model.transform.Find("Litre").GetComponentInChildren<Text>();
                    txt.text = "12.5L";
                    Text id = model.transform.Find("ID").GetComponentInChildren<Text>();
                    id.text = "C13";
                }
                else if (engineSpawn[sizeIndex] == 4)
                {
                    transform.localScale = new Vector3(1.09f, 1.09f, 1.09f);
                    foreach (mainscript.fluid fluid in engine.FuelConsumption.fluids)
                        fluid.amount *= 1.75f;
                    engine.FuelConsumption.maxC *= 2f;
                    engine.OilConsumptionModifier = 5f;
                    engine.maxMotorPitch = 1.5f;
                    engine.minMotorPitch = 0.5f;
                    engine.maxNm = 979;
                    engine.modifier = 4.715f;
                    // Same curve shape again, peaking at 979 Nm and falling to 691 at the 4200
                    // limit.
                    engine.torqueCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(600f, 289f), new Keyframe(2000f, 979f), new Keyframe(2200f, 950f), new Keyframe(3000f, 950f), new Keyframe(3300f, 921f), new Keyframe(4000f, 719f), new Keyframe(4100f, 719f), new Keyframe(4200f, 691f), new Keyframe(4201f, 1f), new Keyframe(4500f, 1f), new Keyframe(5000f, 0.1f));
                    Text txt = model.transform.Find("Litre").GetComponentInChildren<Text>();
                    txt.text = "15.2L";
                    Text id = model.transform.Find("ID").GetComponentInChildren<Text>();
                    id.text = "C15";
                }
                else if (engineSpawn[sizeIndex] == 5)
                {
                    transform.localScale = new Vector3(1.204f, 1.204f, 1.204f);
                    // This largest size triples the fluid amounts and multiplies maxC by 3.5, the
                    // steepest steps of all five profiles.
                    foreach (mainscript.fluid fluid in engine.FuelConsumption.fluids)
                        fluid.amount *= 3f;
                    engine.FuelConsumption.maxC *= 3.5f;
                    engine.OilConsumptionModifier = 7f;
                    engine.maxMotorPitch = 1.5f;
                    engine.minMotorPitch = 0.5f;
                    engine.maxNm = 1368;
                    engine.modifier = 6.504f;
                    engine.torqueCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(600f, 450f), new Keyframe(2000f, 1368f), new Keyframe(2200f, 1327f), new Keyframe(3000f, 1327f), new Keyframe(3300f, 1287f), new Keyframe(4000f, 1005f), new Keyframe(4100f, 1005f), new Keyframe(4200f, 965f), new Keyframe(4201f, 1f), new Keyframe(4500f, 1f), new Keyframe(5000f, 0.1f));
                    Text txt = model.transform.Find("Litre").GetComponentInChildren<Text>();
                    txt.text = "18.1L";
                    Text id = model.transform.Find("ID").GetComponentInChildren<Text>();
                    id.text = "C18";
                }
                else
                {
                    // Reached for value 1 and for any value outside 2 to 5. Unlike the other
                    // branches, it leaves the fluid amounts unscaled and changes only maxC.
                    transform.localScale = new Vector3(0.781f, 0.781f, 0.781f);
                    engine.FuelConsumption.maxC *= 1.25f;
                    engine.OilConsumptionModifier = 2f;
                    engine.maxMotorPitch = 1.5f;
                    engine.minMotorPitch = 0.5f;
                    engine.maxNm = 460;
                    engine.modifier = 2.4316f;
                    engine.torqueCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(600f, 92f), new Keyframe(2000f, 460f), new Keyframe(2200f, 440f), new Keyframe(3000f, 440f), new Keyframe(3300f, 420f), new Keyframe(4000f, 330f), new Keyframe(4100f, 330f), new Keyframe(4200f, 310f), new Keyframe(4201f, 1f), new Keyframe(4500f, 1f), new Keyframe(5000f, 0.1f));
                    Text txt = model.transform.Find("Litre").GetComponentInChildren<Text>();
                    txt.text = "7.2L";
                    Text id = model.transform.Find("ID").GetComponentInChildren<Text>();
                    id.text = "C7";
                }
            }

            /// <summary>
            /// Takes sounds from AudioSources whose direct parent is named Name. Rev and Idle
            /// become the given engine's sources and take their mixer groups from this component's
            /// own engine field, so Start must have set that field first. Start and Stop hand over
            /// only their clips.
            /// </summary>
            public void ApplySounds(enginescript Engine, string Name)
            {
                foreach (AudioSource audioSource in gameObject.GetComponentsInChildren<AudioSource>())
                {
                    // The null test comes first, so the parent's name is read only when a parent
                    // exists.
                    if (audioSource.transform.parent != null && audioSource.transform.parent.name == Name)
                    {
                        if (audioSource.gameObject.name == "Rev")
                        {
                            audioSource.outputAudioMixerGroup = engine.SMotor.outputAudioMixerGroup; // mixer motor
                            Engine.SMotor = audioSource;
                        }
                        else if (audioSource.gameObject.name == "Idle")
                        {
                            audioSource.outputAudioMixerGroup = engine.SAlap.outputAudioMixerGroup; // mixer alap
                            Engine.SAlap = audioSource; //Alap = Idle
                        }

                        // A separate if rather than else if, although a name can match only one of
                        // these tests.
                        if (audioSource.gameObject.name == "Start")
                            Engine.SStart = audioSource.clip;
                        if (audioSource.gameObject.name == "Stop")
                            Engine.SStop = audioSource.clip;
                    }
                }
            }
        }
    }
}
