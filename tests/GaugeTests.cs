using System;
using System.IO;
using System.Linq;
using TLDLoader;
using UnityEngine;
using Xunit;
using Gauge = VELTAVEL.VELTAVEL.BelberelTempGuage;

// The tests share the game's static world.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
    public class OtherTempGaugeMod : MonoBehaviour { }

    public class GaugeTests {
        /// <summary>
        /// Read as the theory below reads a face name, this gives angles -90 to 90, maximum value
        /// 120, minimum value 50 and a red needle, which
        /// AStartingCompassBecomesAGaugeOnlyWhenItsIdIsTemp checks.
        /// </summary>
        const string Face = "-90f90f120f50fr.dds";
        // The lowest ids that IsTemp accepts.
        const int FirstTempId = 3, SecondTempId = 5, ThirdTempId = 7, FourthTempId = 9;

        // Loads a new world whose mod assets folder holds the given files, then the mod as the loader does.
        static VELTAVEL.VELTAVEL Load(params string[] files) {
            // A new temporary root per call keeps files from earlier tests out, and the VELTAVEL
            // folder is made first so AddFile can write into it before the mod exists.
            ModLoader.AssetsRoot = Directory.CreateTempSubdirectory().FullName;
            Directory.CreateDirectory(Path.Combine(ModLoader.AssetsRoot, "VELTAVEL"));
            foreach (string f in files) AddFile(f);
            // The first test shows a second dbLoad does not read the faces again while this static
            // field is set, so it is cleared to make the mod read this world's files.
            VELTAVEL.VELTAVEL.textures = null;
            mainscript.NewWorld(1);
            var mod = new VELTAVEL.VELTAVEL();
            mod.dbLoad();
            return mod;
        }

        static void AddFile(string name) => File.WriteAllBytes(Path.Combine(ModLoader.AssetsRoot, "VELTAVEL", name), new byte[0]);

        // Spawns an item as the game does and plays two frames, so what it spawns has started.
        static GameObject Spawn(GameObject item) {
            GameObject g = GameObject.Instantiate(item, new Vector3(1, 2, 3), new Quaternion());
            mainscript.M.PostSpawn(g);
            // The first frame starts the spawned item; anything its Start copies joins
            // Engine.objects after that frame took its behaviour list, so only the second frame
            // starts it.
            Engine.PlayFrame();
            Engine.PlayFrame();
            return g;
        }

        static GameObject SpawnGauge() {
            Spawn(itemdatabase.d.items.Last());
            return savedatascript.d.toSaveStuff[FirstTempId].gameObject;
        }

        [Fact]
        public void DbLoadAddsTheComponentOnceReadsTheFacesOnceAndAddsADisabledItem() {
            var mod = Load("a.dds", "b.DDS", "c.png");
            // Added after the first dbLoad, so its absence from textures shows the second call
            // reused them; b.DDS is read and c.png is not, so the extension check ignores case.
            AddFile("d.dds");
            mod.dbLoad();

            Assert.Single(itemdatabase.d.gww2compass.GetComponents<Gauge>());
            Assert.Equal(new[] { "a.dds", "b.DDS" }, VELTAVEL.VELTAVEL.textures.Select(t => t.name).OrderBy(n => n));
            GameObject item = itemdatabase.d.items.Last();
            Assert.Equal("Temperature gauge", item.name);
            Assert.False(item.activeInHierarchy);
            // true is needed because the item is inactive; without it the search skips every
            // object and gives null.
            Assert.False(item.GetComponentInChildren<Collider>(true).enabled);
        }

        [Fact]
        public void SpawningTheItemGivesACompassWithTheLowestFreeTempId() {
            Load(Face);
            // Ids 3, 5 and 7 are taken through the far, near and live lists, a null entry still
            // holding its key, so the lowest free temp id is 9.
            savedatascript.d.data.farStuff[FirstTempId] = "far";
            savedatascript.d.data.nearStuff[SecondTempId] = "near";
            savedatascript.d.toSaveStuff[ThirdTempId] = null;

            GameObject item = Spawn(itemdatabase.d.items.Last());

            // The destroyed item is still a reference, so Assert.Null would fail; only the
            // overloaded == counts it as null.
            Assert.True(item == null);
            GameObject compass = savedatascript.d.toSaveStuff[FourthTempId].gameObject;
            Assert.NotNull(compass.GetComponent<compassscript>());
            Assert.NotNull(compass.GetComponent<Gauge>());
        }

        [Fact]
        public void AStartingCompassBecomesAGaugeOnlyWhenItsIdIsTemp() {
            Load(Face);
            GameObject gauge = SpawnGauge();
            // With only id 3 taken, this compass gets id 0, which is not a temp id, so it stays a
            // compass.
            GameObject compass = Spawn(itemdatabase.d.gww2compass);

            meterscript meter = gauge.GetComponent<Gauge>().meter;
            Assert.Equal(Face, meter.R.material.mainTexture.name);
            Assert.False(gauge.GetComponent<compassscript>().enabled);
            mutatoscript needle = meter.mutatok[0].mutato;
            Assert.Equal(new[] { -90f, 90f, 50f, 120f }, new[] { needle.minAngle, needle.maxAngle, needle.minValue, needle.maxValue });
            Assert.Equal(Color.red, needle.OffM.color);
            Assert.Equal(Color.red, needle.OnM.color);
            Assert.All(meter.szamlapok[0].forgo.szamok, s => Assert.False(s.r.enabled));

            Assert.Equal(0, compass.GetComponent<tosaveitemscript>().idInSave);
            Assert.Null(compass.GetComponent<Gauge>());
            Assert.Null(compass.transform.Find("TempFace"));
            Assert.True(compass.GetComponent<compassscript>().enabled);
        }

        [Fact]
        public void InACarTheNeedleReadsTheEngineTemperatureLitOnlyWithLampsAndIgnition() {
            Load(Face);
            GameObject gauge = SpawnGauge();
            meterscript meter = gauge.GetComponent<Gauge>().meter;
            mutatoscript needle = meter.mutatok[0].mutato;
            carscript car = new GameObject("car").AddComponent<carscript>();
            car.Engine = car.gameObject.AddComponent<enginescript>();
            car.Engine.temp = 95;
            car.lampak = 1;
            car.ignition = true;
            gauge.transform.SetParent(car.transform);

            Engine.PlayFrame();
            Assert.Equal(95, meter.mutatok[0].value);
            Assert.Same(meter.OnM, meter.R.material);
            Assert.Same(needle.OnM, needle.R.material);

            // Ignition off alone unlights face and needle though the lamps stay on; the next step
            // checks lamps off alone.
            car.ignition = false;
            Engine.PlayFrame();
            Assert.Same(meter.OffM, meter.R.material);
            Assert.Same(needle.OffM, needle.R.material);

            car.ignition = true;
            car.lampak = 0;
            Engine.PlayFrame();
            Assert.Same(meter.OffM, meter.R.material);

            gauge.transform.SetParent(null);
            Engine.PlayFrame();
            Assert.Equal(0, meter.mutatok[0].value);
        }

        [Theory]
        [InlineData("-90f90fabc.dds", -90, 90, 160, 40, "white")]
        [InlineData("1f2f3f4frbw.dds", 1, 2, 3, 4, "white")]
        [InlineData("1f2f3f4frb.dds", 1, 2, 3, 4, "black")]
        [InlineData("1f2f3f4fR.dds", 1, 2, 3, 4, "red")]
        [InlineData("1f2f3f4fz.dds", 1, 2, 3, 4, "grey")]
        public void TheFaceNameSetsAnglesValuesAndColour(string face, float minAngle, float maxAngle, float maxValue, float minValue, string colour) {
            Load(face);
            mutatoscript needle = SpawnGauge().GetComponent<Gauge>().meter.mutatok[0].mutato;

            Assert.Equal(new[] { minAngle, maxAngle, minValue, maxValue }, new[] { needle.minAngle, needle.maxAngle, needle.minValue, needle.maxValue });
            Assert.Equal(typeof(Color).GetProperty(colour).GetValue(null), needle.OffM.color);
        }

        [Fact]
        public void WithNoFaceFilesTheGaugeStartsWithTheDefaultsAndLogsTheError() {
            Load("readme.txt");
            TextWriter stdout = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            // The error is expected on standard output, so it is swapped for a StringWriter and
            // restored in finally, so a failing assertion does not leave it redirected.
            try {
                mutatoscript needle = SpawnGauge().GetComponent<Gauge>().meter.mutatok[0].mutato;
                Assert.Equal(new[] { -135f, 195f, 40f, 160f }, new[] { needle.minAngle, needle.maxAngle, needle.minValue, needle.maxValue });
            } finally {
                Console.SetOut(stdout);
            }
            Assert.Contains("IndexOutOfRangeException", log.ToString());
        }

        [Fact]
        public void AGaugeThatIsNotAttachableDropsTheComponent() {
            Load(Face);
            UnityEngine.Object.Destroy(itemdatabase.d.gww2compass.GetComponent<attachablescript>());

            GameObject gauge = SpawnGauge();

            Assert.Null(gauge.GetComponent<Gauge>());
            Assert.NotNull(gauge.transform.Find("TempFace"));
        }

        [Fact]
        public void AGaugeRemovesAnotherGaugeModsBehaviourAndACompassKeepsIt() {
            Load(Face);
            itemdatabase.d.gww2compass.AddComponent<OtherTempGaugeMod>();

            GameObject gauge = SpawnGauge();
            GameObject compass = Spawn(itemdatabase.d.gww2compass);

            Assert.Null(gauge.GetComponent<OtherTempGaugeMod>());
            Assert.NotNull(compass.GetComponent<OtherTempGaugeMod>());
        }
    }
}
