/*
 * Runs once after the first scene loads and wires up the game around the existing scene objects.
 * Baslat builds colliders for the hall, hides conveyor and pouring-grid objects, positions and
 * sets up the grinder, and prepares the heap. It then calls BaslangicBul to pick a spawn point and
 * wraps the player model in a new root that carries a CharacterController. Finally it attaches
 * control, view, UI, drone, effect and sound components, handing each the shared heap, control,
 * camera and blocker references through its Kur call. The grinder must be moved and transforms
 * synced before the spawn search, because that search raycasts against the scene.
 */
using UnityEngine;

namespace Ogutucu
{
    // Sahne yüklenince oyun sistemlerini kendisi ekler; el elle nesne gerekmez.
    public static class OyunBaslat
    {
        /// <summary>
        /// Fixed horizontal placement for the Ogutucu object; its current height is kept.
        /// </summary>
        private const float MAKINE_X = 23.4f;
        private const float MAKINE_Z = 2f;

        /// <summary>
        /// Scans the hall on a 0.75 m grid, leaving a 1.5 m margin from its edges. Each point must
        /// be clear of the heap and have flat, open floor; the lowest score wins, and the method
        /// returns that point and a yaw toward the heap.
        /// </summary>
        private static Vector3 BaslangicBul(GameObject salon, YiginCizici yigin,
                                            Transform izgara, out float yon)
        {
            // Fallback when there is no hall or it has no renderers: a 60 m cube at the origin, so
            // the scan still covers roughly -28.5 to 28.5 on x and z.
            Bounds salonSinir = new Bounds(Vector3.zero, Vector3.one * 60f);
            if (salon)
            {
                Renderer[] rl = salon.GetComponentsInChildren<Renderer>();
                if (rl.Length > 0)
                {
                    // Starting from the first renderer's bounds keeps the world origin out of the
                    // union.
                    salonSinir = rl[0].bounds;
                    foreach (Renderer r in rl) salonSinir.Encapsulate(r.bounds);
                }
            }
            // Without a ready heap, a zero-size box at the hall centre stands in, so the exclusion
            // below only drops points within 1 m of that centre.
            Bounds yiginSinir = yigin && yigin.Hazir ? yigin.Alan
                : new Bounds(salonSinir.center, Vector3.zero);
            Vector3 izgaraYeri = izgara ? izgara.position : salonSinir.center;
            GameObject ogutucu = GameObject.Find("Ogutucu");
            Bounds makine = new Bounds(izgaraYeri, Vector3.one);
            if (ogutucu)
            {
                Renderer[] mr = ogutucu.GetComponentsInChildren<Renderer>();
                if (mr.Length > 0)
                {
                    makine = mr[0].bounds;
                    foreach (Renderer r in mr) makine.Encapsulate(r.bounds);
                }
            }
            Vector3 best = Vector3.zero;
            float bestSkor = float.MaxValue;
            int maske = Physics.DefaultRaycastLayers;
            for (float x = salonSinir.min.x + 1.5f; x < salonSinir.max.x - 1.5f; x += 0.75f)
            {
                for (float z = salonSinir.min.z + 1.5f; z < salonSinir.max.z - 1.5f; z += 0.75f)
                {
                    // Skip points within 1 m of the heap's horizontal footprint.
                    if (x > yiginSinir.min.x - 1f && x < yiginSinir.max.x + 1f
                        && z > yiginSinir.min.z - 1f && z < yiginSinir.max.z + 1f) continue;
                    // Skip points above the heap floor collider, tested with a ray from height 60
                    // that reaches 120 m down.
                    if (yigin && yigin.zemin
                        && yigin.zemin.Raycast(
                            new Ray(new Vector3(x, 60f, z), Vector3.down),
                            out _, 120f)) continue;
                    RaycastHit hit;
                    // Cast from just below the heap top, down at most 40 m; points with no floor
                    // are dropped.
                    if (!Physics.Raycast(
                            new Vector3(x, yiginSinir.max.y - 0.5f, z),
                            Vector3.down, out hit, 40f, maske,
                            QueryTriggerInteraction.Ignore)) continue;
                    // The floor must be nearly flat: a normal y of at least 0.9 allows about 25.8
                    // degrees of slope.
                    if (hit.normal.y < 0.9f) continue;
                    // Reject floor more than 30 m below the heap top.
                    if (hit.point.y < yiginSinir.max.y - 30f) continue;
                    // Needs a free capsule of radius 0.6 from 0.75 m to 2.6 m above the floor.
                    if (Physics.CheckCapsule(hit.point + Vector3.up * 0.75f,
                            hit.point + Vector3.up * 2.6f, 0.6f, maske,
                            QueryTriggerInteraction.Ignore)) continue;
                    // Needs 4 m of headroom above the floor point.
                    if (Physics.Raycast(hit.point + Vector3.up * 0.1f, Vector3.up,
                                        4f, maske, QueryTriggerInteraction.Ignore)) continue;
                    // Flattens the machine box to y=0 with height 1, so SqrDistance becomes a
                    // horizontal distance to its footprint.
                    Bounds govde = new Bounds(new Vector3(makine.center.x, 0f, makine.center.z),
                                              new Vector3(makine.size.x, 1f, makine.size.z));
                    // Prefers points 1.8 m from the machine's footprint, plus 0.05 per metre from
                    // the grid. For example, a point 3 m from the box and 10 m from the grid
                    // scores 1.2 + 0.5 = 1.7.
                    float sapma = Mathf.Abs(Mathf.Sqrt(govde.SqrDistance(new Vector3(x, 0f, z))) - 1.8f);
                    float skor = sapma + 0.05f * Vector2.Distance(
                        new Vector2(x, z), new Vector2(izgaraYeri.x, izgaraYeri.z));
                    // Adds a penalty of 20 unless the point's offset, projected on the machine's
                    // front direction, reaches at least half the box's x extent plus 0.5.
                    if (OgutucuMakine.Ornek)
                    {
                        Vector3 onYon = OgutucuMakine.Ornek.OnYon;
                        if (Vector3.Dot(new Vector3(x - govde.center.x, 0f,
                                                    z - govde.center.z),
                                        new Vector3(onYon.x, 0f, onYon.z))
                            < govde.extents.x * 0.5f + 0.5f) skor += 20f;
                    }
                    if (skor < bestSkor)
                    {
                        bestSkor = skor;
                        // Lifted 0.05 m so the controller starts just above the floor.
                        best = hit.point + Vector3.up * 0.05f;
                    }
                }
            }
            Debug.Log($"KK: başlangıç {best} salon {salonSinir.min}..{salonSinir.max}"
                      + $" yığın {yiginSinir.min}..{yiginSinir.max}");
            // No point passed every test, so the hall centre at height 0.1 is used instead.
            if (bestSkor == float.MaxValue)
            {
                Debug.LogWarning("KK: uygun başlangıç bulunamadı");
                best = new Vector3(salonSinir.center.x, 0.1f, salonSinir.center.z);
            }
            // Faces the heap centre horizontally; within 0.1 m of it (squared length 0.01), the
            // yaw is 0.
            Vector3 bakis = yiginSinir.center - best;
            bakis.y = 0f;
            yon = bakis.sqrMagnitude > 0.01f
                ? Quaternion.LookRotation(bakis).eulerAngles.y : 0f;
            return best;
        }

        /// <summary>
        /// The attribute makes Unity call this once, after the first scene has loaded.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        private static void Baslat()
        {
            GameObject oyuncu = GameObject.Find("Oyuncu");
            // Does nothing without a player, or when an OyuncuKontrol already sits on the player
            // or a parent.
            if (!oyuncu || oyuncu.GetComponentInParent<OyuncuKontrol>()) return;
            OyunDurumu.Sifirla();
            Application.runInBackground = true;

            GameObject salon = GameObject.Find("Salon");
            if (salon)
            {
                // Adds mesh colliders to static hall meshes, skipping animated parts, objects that
                // already have a collider, and filters with no mesh.
                foreach (MeshFilter mf in salon.GetComponentsInChildren<MeshFilter>())
                {
                    if (mf.GetComponentInParent<Animation>()
                        || mf.GetComponent<Collider>()
                        || !mf.sharedMesh) continue;
                    // Outside the editor, unreadable meshes are skipped with a warning rather than
                    // given a collider.
                    if (!mf.sharedMesh.isReadable && !Application.isEditor)
                    {
                        Debug.LogWarning($"KK: okunamayan model, çarpışma yok: {mf.name}");
                        continue;
                    }
                    MeshCollider mc = mf.gameObject.AddComponent<MeshCollider>();
                    mc.sharedMesh = mf.sharedMesh;
                }
            }
            // Deactivates the conveyor parts and the pouring grid by name; only active objects are
            // found.
            foreach (Transform t in Object.FindObjectsByType<Transform>(FindObjectsSortMode.None))
            {
                if (!t) continue;
                if (t.name == "Bant" || t.name.StartsWith("BantAyak")
                    || t.name.StartsWith("BantCapraz") || t.name == "Dokme_Izgarasi")
                    t.gameObject.SetActive(false);
            }

            GameObject ogutucu = GameObject.Find("Ogutucu");
            if (ogutucu)
            {
                ogutucu.transform.position = new Vector3(
                    MAKINE_X, ogutucu.transform.position.y, MAKINE_Z);
            }
            // SyncTransforms pushes the move and the new colliders into physics before the
            // raycasts in BaslangicBul.
            OgutucuMakine.Kur(ogutucu, 90f);
            Physics.SyncTransforms();

            GameObject kok = new GameObject("Oyuncu_Kontrol");
            YiginCizici yigin = Object.FindFirstObjectByType<YiginCizici>();
            GameObject temiz = GameObject.Find("Yigin_Dolgu_K0");
            // Must run before BaslangicBul, which reads the heap's Hazir, Alan and zemin.
            if (yigin) yigin.Hazirla(temiz);
            GameObject fazla = null;

            // The hopper top serves as the grid point for spawn scoring; it is null without a
            // machine instance.
            Transform izgara = OgutucuMakine.Ornek
                ? OgutucuMakine.Ornek.HazneUst : null;
            Vector3 baslangic = BaslangicBul(salon, yigin, izgara,
                                             out float bakisY);
            kok.transform.SetPositionAndRotation(baslangic,
                Quaternion.Euler(0f, bakisY, 0f));

            // The model sits at the root's origin, turned 180 degrees and scaled to 0.9.
            oyuncu.transform.SetParent(kok.transform, false);
            oyuncu.transform.localPosition = Vector3.zero;
            oyuncu.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            oyuncu.transform.localScale = Vector3.one * 0.9f;
            // Layer 2 is Unity's Ignore Raycast, which DefaultRaycastLayers excludes, so the
            // player is not hit by the scene raycasts that use it.
            Katman(kok.transform, 2);
            // With height 2.5 and centre 1.25, the capsule's bottom sits at the root origin, on
            // the chosen floor point.
            CharacterController cc = kok.AddComponent<CharacterController>();
            cc.height = 2.5f;
            cc.radius = 0.35f;
            cc.center = new Vector3(0f, 1.25f, 0f);
            cc.stepOffset = 0.5f;
            cc.slopeLimit = 55f;
            cc.skinWidth = 0.05f;
            if (yigin && !yigin.zemin)
                Debug.LogWarning("KK: yığın zemini (Yigin_Dolgu_K0 MeshCollider) yok,"
                                 + " kazı ayak önüne düşer.");
            Camera cam = Camera.main;
            Bounds oguSinir = Sinir(GameObject.Find("Ogutucu"));
            Bounds bosSinir = oguSinir;
            if (fazla) bosSinir.Encapsulate(Sinir(fazla));
            BoxCollider engel = null;
            // Sinir gives zero size when the grinder is missing or has no renderers; in that case
            // no blocker box is built and null is passed on.
            if (oguSinir.size != Vector3.zero)
            {
                engel = new GameObject("Ogutucu_Engel").AddComponent<BoxCollider>();
                engel.transform.position = oguSinir.center;
                engel.size = oguSinir.size + new Vector3(0.2f, 0.6f, 0.2f);
            }
            Debug.Log($"KK: öğütücü {oguSinir.min}..{oguSinir.max}, boşaltma"
                      + $" {bosSinir.min}..{bosSinir.max}, ızgara "
                      + (fazla ? Sinir(fazla).center.ToString() : "yok"));
            OyuncuKontrol kontrol = kok.AddComponent<OyuncuKontrol>();
            kontrol.Kur(oyuncu.transform, cam, yigin, bosSinir);
            ElGorunumu el = kok.AddComponent<ElGorunumu>();
            el.Kur(kontrol, oyuncu.transform, yigin);
            OyunArayuz ui = new GameObject("Oyun_Arayuz").AddComponent<OyunArayuz>();
            ui.gameObject.AddComponent<Olcum>();
            ui.gameObject.AddComponent<GorselKalite>();
            ui.Kur(kontrol);
            GameObject dron = GameObject.Find("Dron");
            Transform agiz = new GameObject("Ogutucu_Agiz").transform;
            // Marks the top centre of the unload bounds as the drone's delivery point.
            agiz.position = new Vector3(bosSinir.center.x, bosSinir.max.y, bosSinir.center.z);
            if (dron && yigin)
            {
                dron.AddComponent<DronTasiyici>().Kur(yigin, agiz);
            }
            // These components are created even when the heap or grid is null.
            new GameObject("Dokulme").AddComponent<Dokulme>().Kur(yigin, izgara, engel);
            new GameObject("Hediye_Eylem").AddComponent<HediyeEylem>().Kur(yigin, kontrol);
            new GameObject("Vakum_Girdap").AddComponent<VakumGirdap>().Kur(kontrol, kok.GetComponent<ElGorunumu>(), yigin);
            new GameObject("Darbe_Efekti").AddComponent<DarbeEfekti>().Kur(cam, yigin);
            if (yigin)
            {
                new GameObject("Altin_Deste").AddComponent<AltinDeste>().Kur(yigin, kontrol, cam);
            }
            Ses.Kur();
        }

        /// <summary>
        /// Returns the union of all child renderer bounds: default bounds for a missing object, and
        /// a zero-size box at its position when it has no renderers.
        /// </summary>
        private static Bounds Sinir(GameObject go)
        {
            if (!go) return new Bounds();
            Renderer[] rs = go.GetComponentsInChildren<Renderer>();
            if (rs.Length == 0) return new Bounds(go.transform.position, Vector3.zero);
            Bounds b = rs[0].bounds;
            foreach (Renderer r in rs) b.Encapsulate(r.bounds);
            return b;
        }

        /// <summary>
        /// Sets the layer on the whole hierarchy recursively, since a layer change on a parent does
        /// not reach its children.
        /// </summary>
        private static void Katman(Transform t, int k)
        {
            t.gameObject.layer = k;
            foreach (Transform c in t) Katman(c, k);
        }
    }
}
