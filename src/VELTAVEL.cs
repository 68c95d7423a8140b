/*
 * Adds a temperature gauge variant of the compass item and drives it from the vehicle it sits in.
 * dbLoad attaches the gauge component to the compass prefab, loads dial face textures once, and
 * registers a disabled template item whose spawner creates a compass with a save id that passes
 * IsTemp. When any compass starts, the gauge component turns it into a gauge only if its save id
 * passes IsTemp, and removes itself otherwise. A gauge swaps in a textured face, takes needle
 * angles, value range and colour from the face texture's name, and then Update feeds it the engine
 * temperature and picks lit or unlit materials.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using TLDLoader;

namespace VELTAVEL {
    public class VELTAVEL: Mod {
        // Mod meta
        public override string ID => "VELTAVEL"; // ID
        public override string Name => "Temperature Gauge Mod"; // Name of mod
        public override string Author => "Belberel, RENBEVIO, Contributor"; // Mod author
        public override string Version => "1.4"; // Version
        public override bool UseAssetsFolder => true;     // Weather your assests folder 
        public override bool LoadInMenu => false;
        public override bool LoadInDB => true;
        public static UnityEngine.Texture[] textures;
                public override void dbLoad() {
            // Every compass spawned from the prefab runs the gauge component's Start, which
            // decides per save id whether it stays a compass or becomes a gauge; the null check
            // keeps repeated loads from adding a second copy.
            if (itemdatabase.d.gww2compass.GetComponent<BelberelTempGuage>() == null) itemdatabase.d.gww2compass.AddComponent<BelberelTempGuage>();

            // The array is static, so textures are read from the assets folder only once and
            // reused by every gauge on later database loads.
            if (textures == null) {
                List<UnityEngine.Texture> texturesList = new List<UnityEngine.Texture>();
                foreach (string file in Directory.GetFiles(ModLoader.GetModAssetsFolder(this))) {
                    // The extension test is case-insensitive because the path is lowercased first.
                    if (file.ToLower().EndsWith("dds")) {
                        texturesList.Add(LoadAssets.LoadTexture(this, Path.GetFileName(file), false));
                    }
                }
                textures = texturesList.ToArray();
            }

            // The parent is inactive, so the template and its spawner never run Start themselves;
            // only live copies of the template do.
            GameObject placeholder = new GameObject("TempPlaceholder");
            placeholder.transform.SetParent(mainscript.M.transform);
            placeholder.SetActive(false);
            GameObject temp = new GameObject("Temperature gauge");
            temp.transform.SetParent(placeholder.transform, false);
            // The compass clone is turned 180 degrees about Y under the template so the template
            // shows a gauge rather than a plain compass.
            GameObject.Instantiate<GameObject>(itemdatabase.d.gww2compass, temp.transform, worldPositionStays: false).transform.Rotate(0, 180, 0);
            temp.AddComponent<TempSpawner>();
            // Appending the template to the item list makes it a spawnable item alongside the
            // built-in ones.
            itemdatabase.d.items = itemdatabase.d.items.Append(temp).ToArray();
            temp.GetComponentInChildren<Collider>(true).enabled = false;
        }
        internal class TempSpawner :MonoBehaviour {
            /// <summary>
            /// Replaces itself with a real compass carrying a save id that IsTemp accepts, so the
            /// new compass's gauge component keeps it as a gauge.
            /// </summary>
            public void Start() {
                try {
                    int i = 0;
                    // Picks the lowest id that passes IsTemp and is absent from the pending save
                    // list and from both far and near saved objects.
                    while (
                        !BelberelTempGuage.IsTemp(i) ||
                        savedatascript.d.toSaveStuff.ContainsKey(i) ||
                        savedatascript.d.data.farStuff.ContainsKey(i) ||
                        savedatascript.d.data.nearStuff.ContainsKey(i)
                    ) i++;

                    GameObject g = Instantiate<GameObject>(itemdatabase.d.gww2compass, transform.position, transform.rotation);
                    // Starting the save script with the chosen id is what later makes IsTemp true
                    // for this compass.
                    g.GetComponent<tosaveitemscript>().FStart(i);
                    mainscript.M.PostSpawn(g);
                } catch { /* Do nothing - item to be spawned is modded and not from TLD */ }
                // Destroy only takes effect at the end of the frame, so the object is also
                // deactivated to hide it at once; this runs whether or not spawning threw.
                Destroy(gameObject, 0);
                gameObject.SetActive(false);
            }
        }
        [DisallowMultipleComponent]
        public class BelberelTempGuage: MonoBehaviour {
            public meterscript meter;
            public attachablescript attach;
            public void Start() {

                if (TryGetComponent<tosaveitemscript>(out tosaveitemscript component)) {
                    if(!component.started) component.FStart();
                    // The random source is seeded from the save id times 987 times the world seed,
                    // so the same compass gets the same face on every load.
                    System.Random rng = new System.Random((int)(component.idInSave * 987 * mainscript.M.seed));
                    if (IsTemp(component.idInSave)) {
                        // Remove all mod classes - other gauge mods interfere with this script
                        RemoveAllModClasses();
                        // Hides the compass's own visible mesh so only the new face shows.
                        gameObject.GetComponentInChildren<MeshRenderer>().enabled = false;
                        compassscript comp = gameObject.GetComponent<compassscript>();
                        meter = comp.meter;
                        comp.enabled = false;

                        // new meter faces
                        try {
                            GameObject face = new GameObject("TempFace");
                            face.transform.SetParent(gameObject.transform, false);
                            // Negative X mirrors the borrowed mesh and the tiny Z flattens it into
                            // a disc just in front of the compass.
                            face.transform.localScale = new Vector3(-0.075f, 0.075f, 0.000001f);
                            face.transform.localPosition = new Vector3(0, 0, -0.008f);
                            face.AddComponent<MeshFilter>().mesh = itemdatabase.d.gerror.GetComponentInChildren<MeshFilter>().mesh;
                            meter.R = face.AddComponent<MeshRenderer>();

                            meter.OffM = new Material(Shader.Find("Standard"));
                            // With an empty texture array this index throws, and the catch below
                            // only logs it.
                            meter.OffM.mainTexture = textures[rng.Next(0, textures.Length)];

                            // Puts the Standard shader into alpha-blended mode with no depth
                            // writes and the transparent render queue, so the face's transparent
                            // areas show the needle behind.
                            meter.OffM.SetFloat("_Mode", 2f);
                            meter.OffM.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                            meter.OffM.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                            meter.OffM.SetInt("_ZWrite", 0);
                            meter.OffM.EnableKeyword("_ALPHATEST_ON");
                            meter.OffM.EnableKeyword("_ALPHABLEND_ON");
                            meter.OffM.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                            meter.OffM.SetFloat("_SpecularHighlights", 0);
                            meter.OffM.EnableKeyword("_SPECULARHIGHLIGHTS_OFF");
                            meter.OffM.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;

                            // The lit material copies all the transparency settings above and then
                            // adds emission from the face texture itself, so the painted markings
                            // glow at 0.8 grey.
                            meter.OnM = new Material(meter.OffM);
                            // Set emission:
                            meter.OnM.EnableKeyword("_EMISSION");
                            meter.OnM.SetTexture("_EmissionMap", meter.OnM.mainTexture);
                            meter.OnM.SetColor("_EmissionColor", new UnityEngine.Color(0.8f, 0.8f, 0.8f));
                            meter.OnM.name = "ON_Material";
                            meter.R.material = meter.OffM;
                            meter.R.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
                        } catch (Exception e) {
                            UnityEngine.Debug.Log(e.ToString());
                        }


                        // The attachable script decides at the end of Start whether this component
                        // survives.
                        attach = GetComponent<attachablescript>();
                        // Load custom values
                        float minRot = -135;
                        float maxRot = 195;
                        float maxValue = 160;
                        float minValue = 40;
                        Color mainColor = Color.white;
                        try {
                            // The face file name is split on lowercase 'f' into min angle, max
                            // angle, max value, min value and colour, in that order. For example
                            // "-135f195f160f40fw" gives -135, 195, 160, 40 and white. Missing or
                            // unparsable fields keep the defaults above.
                            string[] data = Path.GetFileNameWithoutExtension(meter.R.material.mainTexture.name).Split(new char[] { 'f' }, StringSplitOptions.RemoveEmptyEntries);
                            if (data.Length != 0) {
                                if (data[0] != null) {
                                    // Every character except digits and minus is stripped before
                                    // parsing, so stray letters in a field are ignored.
                                    data[0] = System.Text.RegularExpressions.Regex.Replace(data[0], @"[^0-9-]+", "");
                                    if (float.TryParse(data[0], out float f)) minRot = f;
                                }
                                if (data.Length > 1 && data[1] != null) {
                                    data[1] = System.Text.RegularExpressions.Regex.Replace(data[1], @"[^0-9-]+", "");
                                    if (float.TryParse(data[1], out float f)) maxRot = f;
                                }
                                if (data.Length > 2 && data[2] != null) {
                                    data[2] = System.Text.RegularExpressions.Regex.Replace(data[2], @"[^0-9-]+", "");
                                    if (float.TryParse(data[2], out float f)) maxValue = f;
                                }
                                if (data.Length > 3 && data[3] != null) {
                                    data[3] = System.Text.RegularExpressions.Regex.Replace(data[3], @"[^0-9-]+", "");
                                    if (float.TryParse(data[3], out float f)) minValue = f;
                                }
                                if (data.Length > 4 && data[4] != null) {
                                    string loweredData = data[4].ToLower();
                                    // Colour letters are tested in the order w, b, r, so a field
                                    // holding both 'b' and 'r' gives black; any other text gives
                                    // grey.
                                    if (loweredData.Contains('w')) mainColor = Color.white;
                                    else if (loweredData.Contains('b')) mainColor = Color.black;
                                    else if (loweredData.Contains('r')) mainColor = Color.red;
                                    else mainColor = Color.grey;
                                }
                            }
                        } catch { /* On error keep using the defaults */ }

                        foreach (meterscript.meterstuff meterstuff in meter.mutatok) {
                            // mutato positions
                            meterstuff.mutato.minAngle = minRot;
                            meterstuff.mutato.maxAngle = maxRot;
                            meterstuff.mutato.minValue = minValue;
                            meterstuff.mutato.maxValue = maxValue;
                            // The needle materials are copied before tinting, so the colour change
                            // affects only this gauge's needles.
                            meterstuff.mutato.OffM = new Material(meterstuff.mutato.OffM);
                            meterstuff.mutato.OffM.color = mainColor;
                            meterstuff.mutato.OnM = new Material(meterstuff.mutato.OnM);
                            meterstuff.mutato.OnM.color = mainColor;
                            // Needle emission is the needle colour scaled by 0.45, so a white
                            // needle glows at 0.45 grey when lit.
                            meterstuff.mutato.OnM.SetColor("_EmissionColor", new UnityEngine.Color(mainColor.r * 0.45f, mainColor.g * 0.45f, mainColor.b * 0.45f));
                            meterstuff.mutato.R.material = meterstuff.mutato.OffM;
                            meterstuff.mutato.inv = false;
                            meterstuff.mutato.inputValueOffset = 0f;
                            meterstuff.tipus = "tempgauge";
                            meterstuff.mutato.lerpAngle = false;
                        }
                        // hide the numbers
                        foreach (meterscript.szamlap szamlap in meter.szamlapok) {
                            if (szamlap.forgo != null) {
                                forgoszamlap.szam[] szamok = szamlap.forgo.szamok;
                                // Every number on a rotating dial is hidden, and the child holding
                                // the usable script is deactivated as well.
                                for (int i = 0; i < szamok.Length; i++) {
                                    szamok[i].r.transform.localScale = new Vector3(1, 1, 1);
                                    szamok[i].r.enabled = false;
                                    gameObject.GetComponentInChildren<usablescript>(true).gameObject.SetActive(false);
                                }
                            }
                        }
                        // Only an attachable gauge keeps this component running; every other path,
                        // including ids that fail IsTemp, falls through to removal.
                        if (attach != null) return;
                    }
                }
                enabled = false;
                Destroy(this);
            }


            /// <summary>
            /// Runs only for gauges that kept this component, because meter is set only in that
            /// branch of Start.
            /// </summary>
            public void Update() {
                if (meter == null) return;

                var car = GetComponentInParent<carscript>();

                // The needle reads 0 when the gauge is not inside a car or the car has no engine.
                float mutatoValue = 0;
                if (car != null) {
                    // The face lights only when the car has lamps on and ignition on; outside a
                    // car the face keeps its last material.
                    meter.R.material = car.lampak == 0 || !car.ignition ? meter.OffM : meter.OnM;
                    if (car.Engine != null)
                        mutatoValue = car.Engine.temp;
                }

                foreach (meterscript.meterstuff meterstuff in meter.mutatok) {
                    meterstuff.value = mutatoValue;
                    // Unlike the face, the needles use the lit material whenever there is no car,
                    // and follow the lamp and ignition test otherwise.
                    meterstuff.mutato.R.material = car != null && (car.lampak == 0 || !car.ignition) ? meterstuff.mutato.OffM : meterstuff.mutato.OnM;
                }

            }
            /// <summary>
            /// Disables and destroys every other behaviour on this object whose type name contains
            /// one of the listed substrings, and hides any existing TempFace child, so other gauge
            /// scripts stop driving the same meter.
            /// </summary>
            public void RemoveAllModClasses() {
                try {
                    foreach (MonoBehaviour comp in gameObject.GetComponents<MonoBehaviour>()) {
                        if (comp != this) {
                            string lower = comp.GetType().Name.ToLower();
                            if (lower.Contains("renbevio") || lower.Contains("tacho") || lower.Contains("belberel") || lower.Contains("temp") || lower.Contains("guage") || lower.Contains("gauge") || lower.Contains("distance")) {
                                comp.enabled = false;
                                Destroy(comp);
                                if (transform.Find("TempFace") != null) transform.Find("TempFace").gameObject.SetActive(false);
                            }
                        }
                    }
                } catch {
                    enabled = false;
                    Destroy(this);
                }
            }
            /// <summary>
            /// Seeding a new random source with the id makes the answer fixed for each id, so the
            /// spawner and the gauge component always agree on which ids are gauges.
            /// </summary>
            public static bool IsTemp(int id) => new System.Random(id).Next(7) == 2; 
        }
    }
}
