/*
 * Plays the game's part on the stand-ins in stubs/: loads a new world, loads the mod as the game's
 * loader does, spawns items as the player does, sets them into a running car and prints what each
 * item shows. Arguments: the engine temperature (90) and the assets root (assets).
 */
using System;
using System.Globalization;
using System.Linq;
using TLDLoader;
using UnityEngine;
using Gauge = VELTAVEL.VELTAVEL.BelberelTempGuage;

float temperature = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 90;
if (args.Length > 1) ModLoader.AssetsRoot = args[1];
mainscript.NewWorld(1);

var mod = new VELTAVEL.VELTAVEL();
Console.WriteLine($"{mod.Name} {mod.Version} by {mod.Author}");
if (mod.LoadInDB) mod.dbLoad();

GameObject Spawn(string name) {
    GameObject g = GameObject.Instantiate(itemdatabase.d.items.First(i => i.name == name), new Vector3(0, 1, 0), new Quaternion());
    mainscript.M.PostSpawn(g);
    Engine.PlayFrame();
    return g;
}
Spawn("Temperature gauge");
Spawn("Temperature gauge");
Engine.PlayFrame();
while (!Gauge.IsTemp(Spawn("gww2compass").GetComponent<tosaveitemscript>().idInSave)) { }

carscript car = new GameObject("car").AddComponent<carscript>();
car.Engine = car.gameObject.AddComponent<enginescript>();
car.Engine.temp = temperature;
car.ignition = true;
car.lampak = 1;
var items = savedatascript.d.toSaveStuff.Values.OrderBy(i => i.idInSave).ToList();
items.ForEach(i => i.transform.SetParent(car.transform));

void Print(string title) {
    Engine.PlayFrame();
    Console.WriteLine(title);
    foreach (tosaveitemscript item in items) {
        Gauge gauge = item.GetComponent<Gauge>();
        if (gauge == null) {
            Console.WriteLine($"  id {item.idInSave}: compass");
            continue;
        }
        meterscript meter = gauge.meter;
        string needles = string.Join("; ", meter.mutatok.Select(m => $"needle {m.value} of {m.mutato.minValue}..{m.mutato.maxValue} over {m.mutato.minAngle}..{m.mutato.maxAngle} degrees, {m.mutato.OffM.color}"));
        Console.WriteLine($"  id {item.idInSave}: gauge, face {meter.R.material?.mainTexture?.name}, {(meter.R.material == meter.OnM ? "lit" : "unlit")}, {needles}");
    }
}
Print("Ignition and lamps on:");
car.lampak = 0;
Print("Lamps off:");
