/*
 * Stand-in for the game's own classes: plain fields that the mod reads and writes, and an item
 * database that holds only the van's two items, built as the mod expects them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class itemdatabase
{
    public static itemdatabase d = new itemdatabase();

    public GameObject gbus02engine = Engine();
    public GameObject gbus02full = new GameObject("gbus02full");

    itemdatabase()
    {
        gbus02full.AddComponent<carscript>();
        Object.Instantiate(gbus02engine, gbus02full.transform, false);
    }

    static GameObject Engine()
    {
        GameObject item = Child(null, "gbus02engine");
        item.AddComponent<MeshRenderer>();
        var engine = item.AddComponent<enginescript>();
        item.AddComponent<tosaveitemscript>();
        item.AddComponent<pickupable>();
        engine.TMove = Child(item, "TMove").transform;
        GameObject pulley = Child(engine.TMove.gameObject, "Pulley");
        pulley.AddComponent<MeshRenderer>();
        engine.TRot = new[] { pulley.transform };
        engine.T = Child(engine.TMove.gameObject, "T").transform;
        for (int i = 1; i <= 3; i++)
        {
            GameObject holder = Child(item, "Cap" + i);
            holder.transform.localPosition = new Vector3(i, 0, 0);
            var cap = Child(holder, "Lid").AddComponent<tankcapscript>();
            cap.gameObject.AddComponent<MeshRenderer>();
            cap.TCap = cap.transform;
            cap.TOpen = Child(holder, "Open").transform;
            cap.TClosed = Child(holder, "Closed").transform;
        }
        engine.FuelConsumption = new fuelconsumption { maxC = 2f };
        engine.FuelConsumption.fluids.Add(new mainscript.fluid { amount = 1f });
        engine.SMotor = Source(item, "Motor");
        engine.SAlap = Source(item, "Alap");
        return item;
    }

    static AudioSource Source(GameObject item, string name)
    {
        var source = Child(item, name).AddComponent<AudioSource>();
        source.outputAudioMixerGroup = new AudioMixerGroup { name = name };
        return source;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent?.transform, false);
        return child;
    }
}

public class mainscript
{
    public static mainscript M = new mainscript();

    public int seed;

    [System.Serializable]
    public class fluid
    {
        public float amount;
    }
}

[System.Serializable]
public class fuelconsumption
{
    public List<mainscript.fluid> fluids = new List<mainscript.fluid>();
    public float maxC;
}

public class enginescript : MonoBehaviour
{
    public Transform TMove, T;
    public Transform[] TRot;
    public float startChance, alapRpm, maxRpm;
    public fuelconsumption FuelConsumption;
    public float OilConsumptionModifier, maxMotorPitch, minMotorPitch, maxNm, modifier;
    public AnimationCurve torqueCurve;
    public AudioSource SMotor, SAlap;
    public AudioClip SStart, SStop;
}

public class carscript : MonoBehaviour { }

public class tosaveitemscript : MonoBehaviour
{
    public int idInSave;
}

public class pickupable : MonoBehaviour
{
    public layerScript[] cols;
}

public class layerScript : MonoBehaviour
{
    public pickupable p;

    // The game sets up the piece's physics layer here; the stand-in has no physics.
    public void FStart() { }
}

public class tankcapscript : MonoBehaviour
{
    public Transform TCap, TOpen, TClosed;

    public void UpdCap(bool open) => TCap.position = (open ? TOpen : TClosed).position;
}
