/*
 * Stand-in for the game's own scripts, written from the mod's own calls: plain data with the
 * members the mod uses. mainscript.NewWorld is the stand-in's own: it loads a new world with the
 * item prefabs the mod finds in the game's item database.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class mainscript : MonoBehaviour {
    public static mainscript M;
    public int seed;

    // The game prepares a freshly spawned item here; the stand-in has nothing to prepare.
    public void PostSpawn(GameObject g) { }

    // Sets itemdatabase.d, M and savedatascript.d, and builds the prefabs outside the scene, so
    // only copies of them run.
    public static void NewWorld(int seed) {
        Engine.NewScene();
        GameObject game = new GameObject("Game");
        M = game.AddComponent<mainscript>();
        M.seed = seed;
        savedatascript.d = game.AddComponent<savedatascript>();
        itemdatabase.d = game.AddComponent<itemdatabase>();
        GameObject prefabs = new GameObject("Prefabs");

        itemdatabase.d.gerror = Child(prefabs, "gerror");
        itemdatabase.d.gerror.AddComponent<MeshFilter>().mesh = new Mesh { name = "error" };

        GameObject compass = Child(prefabs, "gww2compass");
        compass.AddComponent<MeshRenderer>();
        compass.AddComponent<Collider>();
        compass.AddComponent<tosaveitemscript>();
        compass.AddComponent<attachablescript>();
        meterscript meter = compass.AddComponent<meterscript>();
        compass.AddComponent<compassscript>().meter = meter;

        mutatoscript needle = Child(compass, "needle").AddComponent<mutatoscript>();
        needle.R = needle.gameObject.AddComponent<MeshRenderer>();
        needle.OffM = new Material(Shader.Find("Standard")) { name = "needle" };
        needle.OnM = new Material(needle.OffM) { name = "needle lit" };
        needle.R.material = needle.OffM;
        meter.mutatok = new List<meterscript.meterstuff> { new meterscript.meterstuff { mutato = needle, tipus = "compass" } };

        forgoszamlap dial = Child(compass, "dial").AddComponent<forgoszamlap>();
        dial.szamok = new forgoszamlap.szam[4];
        for (int i = 0; i < dial.szamok.Length; i++)
            dial.szamok[i] = new forgoszamlap.szam { r = Child(dial.gameObject, "number" + i).AddComponent<MeshRenderer>() };
        meter.szamlapok = new[] { new meterscript.szamlap { forgo = dial } };

        Child(compass, "button").AddComponent<usablescript>();
        itemdatabase.d.gww2compass = compass;
        itemdatabase.d.items = new[] { compass };
        Engine.objects.RemoveAll(Engine.TreeOf(prefabs).Contains);
    }

    static GameObject Child(GameObject parent, string name) {
        GameObject g = new GameObject(name);
        g.transform.SetParent(parent.transform, false);
        return g;
    }
}

public class itemdatabase : MonoBehaviour {
    public static itemdatabase d;
    public GameObject gww2compass, gerror;
    public GameObject[] items;
}

public class savedatascript : MonoBehaviour {
    public static savedatascript d;
    public Dictionary<int, tosaveitemscript> toSaveStuff = new Dictionary<int, tosaveitemscript>();
    public savedata data = new savedata();

    [Serializable]
    public class savedata {
        public Dictionary<int, object> farStuff = new Dictionary<int, object>();
        public Dictionary<int, object> nearStuff = new Dictionary<int, object>();
    }
}

public class tosaveitemscript : MonoBehaviour {
    public bool started;
    public int idInSave;

    public void FStart(int id) {
        idInSave = id;
        started = true;
        savedatascript.d.toSaveStuff[id] = this;
    }

    // Takes the lowest id that none of the save lists holds.
    public void FStart() {
        int id = 0;
        while (savedatascript.d.toSaveStuff.ContainsKey(id) || savedatascript.d.data.farStuff.ContainsKey(id) || savedatascript.d.data.nearStuff.ContainsKey(id)) id++;
        FStart(id);
    }
}

public class compassscript : MonoBehaviour {
    public meterscript meter;
}

public class meterscript : MonoBehaviour {
    public MeshRenderer R;
    public Material OffM, OnM;
    public List<meterstuff> mutatok;
    public szamlap[] szamlapok;

    [Serializable]
    public class meterstuff {
        public mutatoscript mutato;
        public float value;
        public string tipus;
    }

    [Serializable]
    public class szamlap {
        public forgoszamlap forgo;
    }
}

// The needle of a meter.
public class mutatoscript : MonoBehaviour {
    public float minAngle, maxAngle, minValue, maxValue, inputValueOffset;
    public Material OffM, OnM;
    public MeshRenderer R;
    public bool inv, lerpAngle;
}

public class forgoszamlap : MonoBehaviour {
    public szam[] szamok;

    [Serializable]
    public class szam {
        public MeshRenderer r;
    }
}

public class usablescript : MonoBehaviour { }

public class attachablescript : MonoBehaviour { }

public class carscript : MonoBehaviour {
    public int lampak;
    public bool ignition;
    public enginescript Engine;
}

public class enginescript : MonoBehaviour {
    public float temp;
}
