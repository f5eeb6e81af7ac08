/*
 * Simulates loose bundles and single notes that fly off a pile, fall, bounce, ride a conveyor and
 * drop into a hopper, and draws them all with GPU instancing. Kur supplies the pile drawer, grid
 * transform and hopper collider, and the first Update then probes for the conveyor. Each frame,
 * Update fires due delayed dig rings, steps every body by its durum code and rebuilds the
 * per-variant matrix lists in Ciz. Bodies enter through Deste or Yaprak, directly or via KaziDokul
 * and the grid throws, and leave through Bitir, which keeps the counters matching the list. Visual
 * data per kese and cesit is cached in bilgiler, and the instanced material copies are owned here
 * and destroyed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Ogutucu
{
	public class Dokulme : MonoBehaviour
	{
		/// <summary>
		/// Set in Kur and cleared in OnDestroy only while it still points at this instance.
		/// </summary>
		public static Dokulme Ornek;
		/// <summary>
		/// The bundle cap applies only to non-forced spawns, so forced ones from KaziDokul and
		/// IzgarayaAt can push DesteSayi past 240.
		/// </summary>
		public const int EN_COK_DESTE = 240, EN_COK_YAPRAK = 280;
		/// <summary>
		/// sekme is restitution: after an impact the normal speed is -sekme times the incoming one.
		/// surtunme scales both the impact friction impulse and the per-frame sliding friction.
		/// </summary>
		public float surtunme = 0.55f, sekme = 0.18f, bantHiz = 1.8f;
		private const float G = 9.81f;

		// Govde: bir deste veya bir banknot.
		class Govde
		{
			/// <summary>
			/// p is the visual center, because the pivot sits at the mesh bounds center. w is
			/// angular velocity as axis times rate in rad/s.
			/// </summary>
			public Vector3 p, v, w;
			public Quaternion q;
			/// <summary>
			/// gk is read only in HazneUcus.
			/// </summary>
			public float s = 1f, gk = 1f;   // olcek, yercekimi carpani
			public int k, c;                 // kese + cesit
			public bool yaprak, geri;
			/// <summary>
			/// Typical paths are 0 to 1 to 0 on the conveyor, 0 to 2 and then removal below yutY, 0
			/// to 3 to 4 and then removal, and 5 to removal.
			/// </summary>
			public int durum;                // 0 ucus, 1 izgarada, 2 hazneye dusuyor, 3 dur, 4 kayboluyor, 5 izgaraya atildi
			public Vector3 hdf;
			/// <summary>
			/// dur is a rest accumulator in flight, a countdown in states 3 and 4, and grid time in
			/// state 1. A negative sure counts up to 0 while the scale eases back to 1; for notes,
			/// sure above 1 means riding the conveyor.
			/// </summary>
			public float dur, omur, sure;
			// yaprak salinimi
			public float faz, frek, genlik, yawHiz, yaw, egik;
			public Vector3 salYon;
			/// <summary>
			/// taban turns the thinnest axis to up, and yaw and tilt are applied on top of it.
			/// </summary>
			public Quaternion taban;
			public bool temasta;
		}

		class Bilgi
		{
			/// <summary>
			/// K equals Scale(olc) times Translate(-merkez), so TRS(p, q, s) times K places the
			/// mesh centered on p.
			/// </summary>
			public Matrix4x4 K;
			/// <summary>
			/// yari holds half-extents after template scaling, and ince is the index of the
			/// smallest one.
			/// </summary>
			public Vector3 merkez, yari, olc;
			public int ince;
			public Mesh[] parca;
			public Material[] malz;
		}

		struct Dalga
		{
			public float t;
			public Vector3 nokta;
			public float r0, r1;
			public int n;
		}

		private readonly List<Govde> govdeler = new();
		/// <summary>
		/// The key assumes cesit lies in 0..3, and cesit 3 is the note variant.
		/// </summary>
		private readonly Dictionary<int, Bilgi> bilgiler = new(); // kese*4+cesit
		/// <summary>
		/// The lists are reused every frame and only cleared.
		/// </summary>
		private readonly Dictionary<int, List<Matrix4x4>> cizim = new(); // her bilgi icin GPU ornek listesi
		private readonly Dictionary<Material, Material> esMalz = new();
		/// <summary>
		/// Entries are never invalidated, so a collider keeps the type it got on its first lookup.
		/// </summary>
		private readonly Dictionary<Collider, int> turOnbellek = new(); // tur sinifi, bir kez
		private readonly List<Dalga> dalgalar = new();

		public int DesteSayi { get; private set; }
		public int YaprakSayi { get; private set; }
		public int GeriKatilan { get; private set; }  // yigina geri birakilanlar
		public int Yutulan { get; private set; }      // hazneye dusenler
		public readonly int[] DurmaSay = new int[5];  // tur basina durma: diger, yigin(1), bant(2), izgara(3), hazne(4)

		private YiginCizici yigin;
		private Transform izgara;
		private Vector3 izMerkez;
		private Collider engel;

		private Vector3 bantBas, bantYon, bantYan, bantNormal;
		private bool bantVar;
		private float yutY;   // hazneye dusen banknotu silen esik
		private float tepeY;   // izgaraya atisin en yuksek noktasi
		/// <summary>
		/// This gravity multiplier makes thrown arcs faster than ordinary falls.
		/// </summary>
		private const float ATIS_G = 2.2f;

		private int maske;
		private bool bantArandi;
		/// <summary>
		/// Raised only by HazneUcus; Yut counts a body into Yutulan without raising it.
		/// </summary>
		public event System.Action Dustu;

		public void Kur(YiginCizici y, Transform iz, Collider engel)
		{
			Ornek = this;
			yigin = y;
			izgara = iz;
			this.engel = engel;
			// The apex floor is 0.15 above the hopper top, or else 1.6 above the grid, or else 4.
			tepeY = engel ? engel.bounds.max.y + 0.15f : izgara ? izgara.position.y + 1.6f : 4f;
			maske = Physics.DefaultRaycastLayers;   // Ignore Raycast disinda her katman
			// Bant birakilacak merkez, izgaranin GEOMETRISI (renderer sinirlarinin ustu).
			izMerkez = izgara ? izgara.position : Vector3.zero;
			if (izgara)
			{
				var rs = izgara.GetComponentsInChildren<Renderer>();
				if (rs.Length > 0)
				{
					var b = rs[0].bounds;
					foreach (var r in rs) b.Encapsulate(r.bounds);
					// This is the top-center of the combined renderer bounds, used as the throw
					// target and as the conveyor probe origin.
					izMerkez = new Vector3(b.center.x, b.max.y, b.center.z);
				}
			}
		}

		/// <summary>
		/// Casts down from 4 above izMerkez for 6 units and keeps the highest conveyor hit. The
		/// belt direction is the horizontal grid-to-hopper direction projected onto the hit plane,
		/// and the belt start is moved 0.3 back upstream.
		/// </summary>
		private void BantBul()
		{
			bantArandi = true;
			// Hopper bodies are deleted 2.2 below the hopper top; without a hopper collider the
			// threshold is -20.
			yutY = engel ? engel.bounds.max.y - 2.2f : -20f;
			if (izgara && engel)
			{
				// bant izgaradan engele dogru akar
				Vector3 d = engel.bounds.center - izMerkez;
				d.y = 0f;
				d.Normalize();
				foreach (var isabet in Physics.RaycastAll(izMerkez + Vector3.up * 4f, Vector3.down,
					6f, maske, QueryTriggerInteraction.Ignore))
				{
					if (Tur(isabet.collider) != 2) continue;
					if (!bantVar || isabet.point.y > bantBas.y)
					{
						bantVar = true;
						bantNormal = isabet.normal;
						bantYon = Vector3.ProjectOnPlane(d, isabet.normal).normalized;
						// This horizontal side axis is used to keep bodies near the belt middle.
						bantYan = Vector3.Cross(Vector3.up, d).normalized;
						bantBas = isabet.point - bantYon * 0.3f;
					}
				}
			}
			Debug.Log($"KK: dökülme hazır, bant {(bantVar ? bantBas + " yön " + bantYon : "yok")}, " +
				$"hazne altı {yutY:0.0}");
		}

		private void OnDestroy()
		{
			if (Ornek == this) Ornek = null;
			foreach (var m in esMalz.Values)
				if (m) Destroy(m);
		}

		// havadakiYaprak: ucmakta olan yapraklar kalir, gerisi gider
		public void Temizle(bool havadakiYaprak = false)
		{
			dalgalar.Clear();
			if (!havadakiYaprak)
			{
				govdeler.Clear();
				DesteSayi = YaprakSayi = 0;
				return;
			}
			for (int i = govdeler.Count - 1; i >= 0; i--)
			{
				var g = govdeler[i];
				if (!g.yaprak || g.durum != 0 || g.sure > 1f) Bitir(i, g, true);
			}
		}

		// ---------------------------------------------------------------- bilgi

		// Cesidin gorseli (kalip olcegi, parcalar, ornekli malzemeler) ve yari boyutlari.
		Bilgi Al(int k, int c)
		{
			int id = k * 4 + c;
			if (bilgiler.TryGetValue(id, out var b)) return b;
			bilgiler[id] = null;            // bos da olsa saklanir, bulunamayan her govdede
			if (!yigin || yigin.katman == null || k < 0 || k >= yigin.katman.Length) return null; // yeniden aranmaz
			var cs = yigin.katman[k].cesit[c];
			if (cs == null || cs.parca == null || cs.malzeme == null
				|| !yigin.Kalip(k, c, out var kalip)) return null;
			// The scale is the length of each template column; a negative determinant negates z so
			// mirrored templates stay mirrored.
			var olc = new Vector3(((Vector3)kalip.GetColumn(0)).magnitude,
				((Vector3)kalip.GetColumn(1)).magnitude, ((Vector3)kalip.GetColumn(2)).magnitude);
			if (kalip.determinant < 0f) olc.z = -olc.z;
			var e = new Bounds();
			bool ilk = true;
			foreach (var g in cs.parca) if (g)
				{
					if (ilk) { e = g.bounds; ilk = false; }
					else e.Encapsulate(g.bounds);
				}
			b = new Bilgi { olc = olc, merkez = e.center };
			b.K = Matrix4x4.Scale(b.olc) * Matrix4x4.Translate(-e.center);
			// Example: template scale (2,1,0.5) and mesh size (0.2,0.1,0.4) give yari
			// (0.2,0.05,0.1) and ince 1.
			b.yari = new Vector3(Mathf.Abs(e.size.x * olc.x), Mathf.Abs(e.size.y * olc.y),
				Mathf.Abs(e.size.z * olc.z)) * 0.5f;
			// Ties go to x first, then y.
			b.ince = b.yari.x <= b.yari.y && b.yari.x <= b.yari.z ? 0 : b.yari.y <= b.yari.z ? 1 : 2;
			b.parca = cs.parca;
			b.malz = new Material[cs.malzeme.Length];
			for (int i = 0; i < cs.malzeme.Length; i++)
			{
				var m = cs.malzeme[i];
				if (!m) continue;
				if (!esMalz.TryGetValue(m, out var em))     // gorseli takip et (renk/doku ayni kalir)
				{
					// One copy is made per source material and shared by every variant that uses
					// it.
					em = new Material(m) { enableInstancing = true, name = m.name + "_Dokulme" };
					esMalz[m] = em;
				}
				b.malz[i] = em;
			}
			bilgiler[id] = b;
			return b;
		}

		/// <summary>
		/// 1 maps to y, 0 to x, and any other value to z.
		/// </summary>
		private static Vector3 Eksen(int i) => i == 1 ? Vector3.up :
			i == 0 ? Vector3.right : Vector3.forward;

		// Matristen govdenin konumu, donumu ve olcegi
		private static void Ayristir(Matrix4x4 m, Bilgi b, out Vector3 p, out Quaternion q, out float s)
		{
			var a = m.GetColumn(0); var y = m.GetColumn(1); var z = m.GetColumn(2);
			s = Mathf.Max(0.01f, ((Vector3)a).magnitude / Mathf.Abs(b.olc.x));
			var u = (Vector3)y / (s * b.olc.y);
			var f = (Vector3)z / (s * b.olc.z);
			// Degenerate columns fall back to identity.
			q = f.sqrMagnitude > 1e-6f && u.sqrMagnitude > 1e-6f
				? Quaternion.LookRotation(f, u) : Quaternion.identity;
			p = m.MultiplyPoint3x4(b.merkez);
		}

		// ---------------------------------------------------------------- yayma

		public bool Deste(Matrix4x4 m, int k, int c, Vector3 v, Vector3 w, bool geri,
			bool zorla = false)
		{
			// kapasite doluysa once duran bir deste silinir; zorla iken sinir yok
			if (!zorla && DesteSayi >= EN_COK_DESTE && !EskiyiAt(false)) return false;
			var b = Al(k, c);
			if (b == null) return false;
			Ayristir(m, b, out var p, out var q, out float sc);
			// New bundles start in flight (durum 0) with sure 0, so the next step snaps s to 1.
			govdeler.Add(new Govde { p = p, q = q, s = sc, v = v, w = w, k = k, c = c, geri = geri });
			DesteSayi++;
			return true;
		}

		public bool Yaprak(Vector3 p, Vector3 v, int k)
		{
			if (YaprakSayi >= EN_COK_YAPRAK && !EskiyiAt(true)) return false;
			// kesenin yaprak cesidi yoksa ilk kesenin yapragi kullanilir
			var b = Al(k, 3) ?? Al(0, 3);

			if (b == null) return false;
			var taban = Quaternion.FromToRotation(Eksen(b.ince), Vector3.up);
			float yaw = Random.Range(0f, 360f);
			var yon2 = Random.insideUnitCircle.normalized;
			govdeler.Add(new Govde
			{
				p = p,
				v = v,
				k = b == Al(k, 3) ? k : 0,
				c = 3,            // yaprak cesidi
				yaprak = true,
				taban = taban,
				yaw = yaw,
				q = Quaternion.AngleAxis(yaw, Vector3.up) * taban,
				faz = Random.Range(0f, 6.3f),
				frek = Random.Range(2.6f, 4.2f),
				genlik = Random.Range(0.25f, 0.45f),
				yawHiz = Random.Range(-90f, 90f),
				salYon = new Vector3(yon2.x, 0f, yon2.y),
				egik = Random.Range(28f, 48f)
			});
			YaprakSayi++;
			return true;
		}

		// kapasite doldugunda ayni turden duran ilk govdeyi siler
		private bool EskiyiAt(bool yaprak)
		{
			for (int i = 0; i < govdeler.Count; i++)
			{
				var g = govdeler[i];
				if (g.yaprak != yaprak || g.durum != 3) continue;
				Bitir(i, g, true);
				return true;
			}
			return false;
		}

		// Yigindan kazilan parcalar kazi noktasindan disari savrulur; alete gore
		// kopan sayisi ve gecikmeli dalgalar degisir, ustune birkac banknot ucar.
		public void KaziDokul(Vector3 nokta, float r, int alet)
		{
			if (!yigin) return;
			var orta = alet switch
			{
				2 => 9,
				1 => 7,
				0 => 3,
				_ => 2,
			};
			// Example with r 0.5: the rings are 0.425, 1, 1.6 and 2.2, and the immediate ring
			// removes orta pieces between 0.425 and 1.
			float halka0 = r * 0.85f;
			float halka1 = Mathf.Max(r * 1.6f, 1f);
			float halka2 = Mathf.Max(r * 2.3f, 1.6f);
			float halka3 = Mathf.Max(r * 3f, 2.2f);
			float simdi = Time.time;
			KopanKaydir(nokta, yigin.Kopar(nokta, halka0, halka1, orta));
			if (alet == 1 || alet == 2 || alet == 0)      // gecikmeli dalgalar
			{
				// Second ring from halka1 to halka2 after 0.16 s, third from halka2 to halka3 after 0.34 s.
				// With alet 2, orta is 9, so 6 and then 4 pieces.
				dalgalar.Add(new Dalga { t = simdi + 0.16f, nokta = nokta, r0 = halka1, r1 = halka2, n = Mathf.Max(1, orta * 2 / 3) });
				// With alet 1 the two delayed waves remove 4 and then 3 pieces. alet 0 gets only
				// the first delayed wave, removing 2 pieces.
				if (alet != 0) dalgalar.Add(new Dalga { t = simdi + 0.34f, nokta = nokta, r0 = halka2, r1 = halka3, n = Mathf.Max(1, orta / 2) });
			}
			// Random.Range on ints excludes its top, so other tools launch 1 to 3 notes.
			int adet = alet == 3 ? 0 : alet == 0 ? (Random.value < 0.4f ? 1 : 0) : Random.Range(1, 4);
			// Notes use the pile layer at the dig height so their variant matches that layer.
			int katman = yigin.KatmanAt(nokta.y);
			for (int i = 0; i < adet; i++)
				Yaprak(nokta + Vector3.up * Random.Range(0.6f, 1.1f)
						+ Random.insideUnitSphere * 0.25f,
					new Vector3(Random.Range(-0.6f, 0.6f), Random.Range(0.3f, 1.2f), Random.Range(-0.6f, 0.6f)),
					katman);
		}

		/// <summary>
		/// Each piece is pushed horizontally away from the dig point. A piece 0.5 away gets a speed
		/// factor clamped up to 0.8, so 0.88 to 1.44, plus lift. It spins about the horizontal axis
		/// across its outward path, and geri true lets it rejoin the pile.
		/// </summary>
		private void KopanKaydir(Vector3 nokta, List<(Matrix4x4 m, int k, int c)> kopan)
		{
			foreach (var (m, k, c) in kopan)
			{
				var pp = (Vector3)m.GetColumn(3);
				var yon = pp - nokta; yon.y = 0f;
				float uz = yon.magnitude;
				// A piece at the dig point gets a random direction, which can have a vertical
				// part.
				yon = uz > 0.001f ? yon / uz : Random.insideUnitSphere;
				var hiz = yon * Random.Range(1.1f, 1.8f) * Mathf.Clamp(uz * 0.8f, 0.8f, 1.6f)
					+ Vector3.up * Random.Range(0.12f, 0.45f);
				var aci = Vector3.Cross(Vector3.up, yon) * Random.Range(3f, 7f)
					+ Random.insideUnitSphere * 1.5f;
				Deste(m, k, c, hiz, aci, true, true);
			}
		}

		// -------------------------------------------------------------- izgara

		public bool IzgarayaAt(Matrix4x4 m, int k, int c, float yukseklik)
		{
			var b = Al(k, c);
			if (b == null) return false;
			Ayristir(m, b, out var p, out var q, out float sc);
			var hdf = IzgaraHedef();
			var v = AtisHizi(p, hdf, yukseklik);
			// atilan zaten ucuyor, silinmesin
			if (!Deste(m, k, c, v, Random.onUnitSphere * Random.Range(4f, 9f), false, true)) return false;
			// Deste appends, so the last entry is the body just added.
			var g = govdeler[govdeler.Count - 1];
			g.sure = -0.32f; g.durum = 5; g.hdf = hdf; g.gk = ATIS_G;
			return true;
		}

		// Parabolun tepesi en az tepeY; yercekimi G * ATIS_G.
		private Vector3 AtisHizi(Vector3 p, Vector3 hedef, float yukseklik)
		{
			float g = G * ATIS_G;
			var tepe = Mathf.Max(tepeY, Mathf.Max(p.y, hedef.y) + 0.8f) + Mathf.Clamp01(yukseklik - 0.5f) * 0.9f;
			float v = Mathf.Sqrt(2f * g * (tepe - p.y));
			float t = v / g + Mathf.Sqrt(2f * (tepe - hedef.y) / g);
			var d = hedef - p; d.y = 0f;
			return d / t + Vector3.up * v;
		}

		public Vector3 IzgaraHedef()
		{
			// The target lies within a 0.75 disk, 0.3 above the grid top.
			var d = Random.insideUnitCircle * 0.75f;
			return izMerkez + new Vector3(d.x, 0.3f, d.y);
		}

		public bool IzgarayaYaprak(Vector3 p)
		{
			var hdf = IzgaraHedef();
			var v = AtisHizi(p, hdf, Random.Range(0.5f, 1.5f));
			// The note cap applies here, and kese 0 is always used.
			if (!Yaprak(p, v, 0)) return false;
			var g = govdeler[govdeler.Count - 1];
			g.durum = 5; g.hdf = hdf; g.gk = ATIS_G;
			// Spin only matters while durum is 5, since note flight rebuilds q from its flutter
			// values.
			g.w = Random.onUnitSphere * Random.Range(6f, 12f);
			return true;
		}

		/// <summary>
		/// A thrown body flies without any collision tests. It counts as swallowed once it descends
		/// more than 0.9 below its target, that is 0.6 under the grid top. After 6 s it is removed
		/// without being counted.
		/// </summary>
		private void HazneUcus(int i, Govde g, float dt)
		{
			g.v.y -= G * g.gk * dt;
			g.p += g.v * dt;
			if (g.w.sqrMagnitude > 1e-4f)
				g.q = Quaternion.AngleAxis(g.w.magnitude * dt * Mathf.Rad2Deg, g.w.normalized) * g.q;
			// hedefin altina inince hazneye dusmus sayilir
			if (g.v.y < 0f && g.p.y < g.hdf.y - 0.9f)
			{
				Yutulan++;
				Dustu?.Invoke();
				Bitir(i, g, false);
			}
			else if (g.omur > 6f) Bitir(i, g, false);
		}

		// -------------------------------------------------------------- adim

		private void Update()
		{
			if (!bantArandi) BantBul();
			// Iterating backwards lets due waves be removed in place, and a wave is dropped even
			// when yigin is gone.
			for (int j = dalgalar.Count - 1; j >= 0; j--)
			{
				if (Time.time < dalgalar[j].t) continue;
				var d = dalgalar[j];
				dalgalar.RemoveAt(j);
				if (yigin) KopanKaydir(d.nokta, yigin.Kopar(d.nokta, d.r0, d.r1, d.n));
			}
			// Capping dt at 0.05 limits tunnelling on long frames; a zero dt skips physics but
			// still draws.
			float dt = Mathf.Min(Time.deltaTime, 0.05f);
			if (dt <= 0f || govdeler.Count == 0) { Ciz(); return; }
			// Iterating backwards keeps a Bitir call inside a step from skipping the next body.
			for (int i = govdeler.Count - 1; i >= 0; i--)
			{
				var g = govdeler[i];
				g.omur += dt;
				if (g.sure < 0f) g.sure = Mathf.Min(0f, g.sure + dt);
				if (g.yaprak) YaprakAdim(i, g, dt); else DesteAdim(i, g, dt);
			}
			Ciz();
		}

		private void DesteAdim(int i, Govde g, float dt)
		{
			var b = Al(g.k, g.c);
			if (b == null) { Bitir(i, g, false); return; }
			if (g.sure < 0f) g.s = Mathf.Lerp(g.s, 1f, 1f - Mathf.Exp(-dt * 9f)); // olcek 1'e doner
			else g.s = 1f;
			if (g.durum == 5) { HazneUcus(i, g, dt); return; }
			if (g.durum == 2) { Yut(i, g, dt); return; } // hazneye dusuyor
			if (g.durum == 1) { IzgaradanGec(i, g, dt, b); return; }
			if (g.durum == 3)
			{
				g.dur -= dt;
				if (g.dur <= 0f) g.durum = 4;
				return;
			}
			if (g.durum == 4)   // durdu: solup gider
			{
				g.p.y -= 0.16f * dt; g.dur -= dt;
				if (g.dur < -0.9f) Bitir(i, g, false);
				return;
			}
			// ucus
			g.v.y -= G * dt;
			g.p += g.v * dt;
			// Only pile-born bundles are kept inside the pit.
			if (g.geri) CukurDuvari(g);
			if (g.w.sqrMagnitude > 1e-4f)
				g.q = Quaternion.AngleAxis(g.w.magnitude * dt * Mathf.Rad2Deg, g.w.normalized) * g.q;
			// govdenin dusey yari yuksekligi
			float yari = 0f;
			for (int e = 0; e < 3; e++)
				yari += Mathf.Abs(Vector3.Dot(Vector3.up, g.q * Eksen(e))) * b.yari[e] * g.s;
			// The ray starts above the center by the half-height, 0.3 and this frame's fall, so a
			// fast body never starts below the surface.
			float yukari = 0.3f + Mathf.Max(0f, -g.v.y) * dt + yari;
			if (g.p.y < -40f || g.omur > 60f) { Bitir(i, g, false); return; }
			if (!Zemin(g.p, yukari, yukari + yari + 0.6f, out var h, out int tur))
			{
				g.temasta = false;
				return;
			}
			// fark is the gap between the body's bottom and the surface; above 0.01 it is still
			// airborne.
			float fark = g.p.y - yari - h.point.y;
			if (fark > 0.01f) { g.temasta = false; return; }
			// Hopper and grid hits switch state before any bounce, and a grid hit also stops the
			// body.
			if (tur == 4) { g.durum = 2; return; }
			if (tur == 3) { g.durum = 1; g.dur = 0f; g.v = Vector3.zero; return; }
			if (fark < 0f) g.p.y -= fark;
			// carpma: sekme ve surtunme
			var n = h.normal;
			float vn = Vector3.Dot(g.v, n);
			if (vn < 0f)
			{
				var teget = Vector3.ProjectOnPlane(g.v, n);
				// The friction impulse is capped at the tangential speed, so it can stop a slide
				// but never reverse it.
				float kayip = Mathf.Min(teget.magnitude, surtunme * (1f + sekme) * -vn);
				if (teget.sqrMagnitude > 1e-6f) g.v -= teget.normalized * kayip;
				g.v -= (1f + sekme) * vn * n;
				var r = Vector3.ProjectOnPlane(Random.onUnitSphere, n) * 0.6f;
				// Impact spin grows with impact speed, capped at 6.
				g.w += Vector3.Cross(r, n) * Mathf.Min(-vn, 6f) * 1.2f;
			}
			var vt = Vector3.ProjectOnPlane(g.v, n);
			// The slowdown is mu times g times n.y per second, so a vertical wall adds none.
			float fr = surtunme * G * Mathf.Max(0f, n.y) * dt;
			if (tur == 2 && bantVar) vt = BantTasi(g, vt, dt);
			else vt = vt.magnitude > fr ? vt - vt.normalized * fr : Vector3.zero;
			// Only the outward normal component is kept.
			g.v = vt + Mathf.Max(0f, Vector3.Dot(g.v, n)) * n;
			// en ince eksen yuzeye dik yatar
			var ek = g.q * Eksen(b.ince);
			// The thinnest axis turns toward whichever sign of the normal is nearer, so the body
			// settles without flipping.
			var yatik = Quaternion.FromToRotation(ek, Vector3.Dot(ek, n) >= 0f ? n : -n) * g.q;
			g.q = Quaternion.Slerp(g.q, yatik, 1f - Mathf.Exp(-dt * 7f));
			g.w *= Mathf.Exp(-dt * 7f);
			g.temasta = true;
			// Bodies on the conveyor never come to rest.
			if (tur == 2) { g.dur = 0f; return; }
			// While the pile fill rises, bodies on the pile count as resting even while moving,
			// and settle after 0.6 s.
			bool dolgu = tur == 1 && yigin && yigin.DolguYukseliyor;
			if (dolgu) g.dur += dt;
			else if (g.v.sqrMagnitude < 0.02f && g.w.sqrMagnitude < 0.5f) g.dur += dt;
			else g.dur = 0f;
			if (g.dur < (dolgu ? 0.6f : 0.25f)) return;
			DurmaSay[Mathf.Clamp(tur, 0, 4)]++;
			// yigindan kopan deste yigin zeminine durursa yigina geri katilir
			if (g.geri && tur == 1 && yigin && yigin.Toplam < 150000)
			{
				// TRS with unit scale times K rebuilds the matrix layout that Ayristir reads.
				yigin.Birak(g.k, g.c, Matrix4x4.TRS(g.p, g.q, Vector3.one) * b.K);
				GeriKatilan++;
				Bitir(i, g, false);
				return;
			}
			g.durum = 3;
			// After 5 to 8 s the body fades in state 4, sinking 0.16 per second for about 0.9 s
			// more.
			g.dur = Random.Range(5f, 8f);
			g.v = g.w = Vector3.zero;
		}

		// yigin alaninin kenarlarindan geri sekme
		private void CukurDuvari(Govde g)
		{
			if (!yigin || !yigin.zemin) return;
			var a = yigin.Alan;
			if (g.p.x < a.min.x + 0.4f) { g.p.x = a.min.x + 0.4f; if (g.v.x < 0f) g.v.x *= -0.2f; }
			if (g.p.x > a.max.x - 0.4f) { g.p.x = a.max.x - 0.4f; if (g.v.x > 0f) g.v.x *= -0.2f; }
			if (g.p.z < a.min.z + 0.4f) { g.p.z = a.min.z + 0.4f; if (g.v.z < 0f) g.v.z *= -0.2f; }
			if (g.p.z > a.max.z - 0.4f) { g.p.z = a.max.z - 0.4f; if (g.v.z > 0f) g.v.z *= -0.2f; }
		}

		/// <summary>
		/// The main ray covers p.y+yukari down to p.y+yukari-uzunluk. The pile floor is also cast
		/// against its own collider from 1 above the area top, and that hit wins only if it lies
		/// within this span and above the main hit.
		/// </summary>
		private bool Zemin(Vector3 p, float yukari, float uzunluk,
			out RaycastHit h, out int tur)
		{
			bool vardi = Physics.Raycast(p + Vector3.up * yukari, Vector3.down, out h,
				uzunluk, maske, QueryTriggerInteraction.Ignore);
			tur = vardi ? Tur(h.collider) : 0;
			// yigin zemini ayrica denenir
			if (tur != 1 && yigin && yigin.zemin)
			{
				var b = yigin.Alan;
				if (p.x >= b.min.x && p.x <= b.max.x && p.z >= b.min.z && p.z <= b.max.z
					&& p.y <= b.max.y + 1f)
				{
					// daha yuksek olan temas alinir
					if (yigin.zemin.Raycast(new Ray(new Vector3(p.x, b.max.y + 1f, p.z), Vector3.down),
						out var r, b.size.y + 2f) && r.point.y > p.y - uzunluk + yukari
						&& (!vardi || r.point.y > h.point.y))
					{
						h = r; tur = 1; vardi = true;        // tur 1 = zemin (sekme + durma)
					}
				}
			}
			return vardi;
		}

		// tur: 0 diger, 1 yigin zemini, 2 bant, 3 izgara, 4 hazne; kolider basina bir kez
		private int Tur(Collider c)
		{
			if (!c) return 0;
			if (turOnbellek.TryGetValue(c, out int tur)) return tur;
			tur = 0;
			if (yigin && c == yigin.zemin) tur = 1;
			else if (c == engel) tur = 4;
			else
				for (var t = c.transform; t && tur == 0; t = t.parent)
				{
					var ad = t.name;
					if (ad.StartsWith("Bant")) tur = 2;
					else if (ad.StartsWith("Dokme_Izgara")) tur = 3;
					else if (ad == "Salon") break;
				}
			turOnbellek[c] = tur;
			return tur;
		}

		// Teget hiz bant yonune cekilir, kenara kayan bandin ortasina itilir
		private Vector3 BantTasi(Govde g, Vector3 vt, float dt)
		{
			var hedef = bantYon * bantHiz;
			float yan = Vector3.Dot(g.p - bantBas, bantYan);
			if (Mathf.Abs(yan) > 0.62f)   // bandin ortasina dogru
				hedef -= bantYan * Mathf.Sign(yan) * 0.8f;
			return Vector3.MoveTowards(vt, hedef, dt * 7f);
		}

		// izgaradan yavasca gecer, sonra bandin basina konur; bant yoksa silinir
		private void IzgaradanGec(int i, Govde g, float dt, Bilgi b)
		{
			g.p.y -= 0.7f * dt;
			g.dur += dt;
			if (g.dur < 0.45f) return;
			if (!bantVar) { Bitir(i, g, false);  return; }
			g.p = bantBas
				+ bantYan * Random.Range(-0.45f, 0.45f)
				+ bantNormal * (0.25f + (g.yaprak ? 0.05f : b.yari[b.ince]));
			g.v = bantYon * bantHiz;
			g.w = g.yaprak ? Vector3.zero : Random.onUnitSphere * 1.5f;
			g.durum = 0; g.dur = 0f;
			g.temasta = false;
			if (g.yaprak) g.sure = 99f; // yaprak bantta kayar
		}

		private void Yut(int i, Govde g, float dt)
		{
			g.v.y -= G * dt;
			g.v.x *= 1f - dt * 2f; g.v.z *= 1f - dt * 2f;
			g.p += g.v * dt;
			if (g.w.sqrMagnitude > 1e-4f)
				g.q = Quaternion.AngleAxis(g.w.magnitude * dt * Mathf.Rad2Deg, g.w.normalized) * g.q;
			if (g.p.y < yutY) { Yutulan++; Bitir(i, g, false); }
		}

		private void YaprakAdim(int i, Govde g, float dt)
		{
			var b = Al(g.k, 3);
			if (b == null) { Bitir(i, g, false); return; }
			if (g.durum == 5) { HazneUcus(i, g, dt); return; }
			if (g.durum == 2) { Yut(i, g, dt); return; }
			if (g.durum == 1) { IzgaradanGec(i, g, dt, b); return; }
			if (g.durum == 3)
			{
				g.dur -= dt;
				if (g.dur <= 0f) g.durum = 4;
				return;
			}
			if (g.durum == 4)
			{
				g.p.y -= 0.1f * dt; g.dur -= dt;
				if (g.dur < -0.8f) Bitir(i, g, false);
				return;
			}
			if (g.p.y < -40f || g.omur > 60f) { Bitir(i, g, false); return; }
			// bantta: yuzeye yatar ve bantla tasinir
			if (g.sure > 1f)
			{
				g.p += g.v * dt;
				var bn = bantNormal;
				g.q = Quaternion.Slerp(g.q, Quaternion.FromToRotation(g.q * Eksen(b.ince),
					Vector3.Dot(g.q * Eksen(b.ince), bn) >= 0f ? bn : -bn) * g.q,
					1f - Mathf.Exp(-dt * 8f));
				// The ray starts 0.3 out along the belt normal and reaches 0.8.
				if (Physics.Raycast(g.p + bn * 0.3f, -bn, out var zr, 0.8f, maske, QueryTriggerInteraction.Ignore)
					&& Tur(zr.collider) == 2)
				{
					g.p = zr.point + bn * 0.012f;
					g.v = BantTasi(g, g.v, dt);
				}
				else { g.sure = 0f; g.temasta = false; }
				return;
			}
			g.faz += g.frek * dt;
			float sn = Mathf.Sin(g.faz), cs = Mathf.Cos(g.faz);
			// salinimla degisen dusus hizi
			float dHdf = -(0.55f + 0.9f * sn * sn) * 1.15f;
			// The note speeds up under gravity until it reaches the target, then eases toward it.
			if (g.v.y > dHdf) g.v.y = Mathf.Max(dHdf, g.v.y - G * dt);
			else g.v.y = Mathf.Lerp(g.v.y, dHdf, 1f - Mathf.Exp(-dt * 3.5f));
			var yat = new Vector3(g.v.x, 0f, g.v.z) * Mathf.Exp(-dt * 1.6f);
			g.v.x = yat.x; g.v.z = yat.z;
			// This is the derivative of genlik times sin(faz), so the sway amplitude is genlik.
			var yanal = g.salYon * (g.genlik * g.frek * cs);
			g.p += (g.v + yanal) * dt;
			g.yaw += g.yawHiz * dt;
			var egikEksen = Vector3.Cross(Vector3.up, g.salYon);
			// The orientation is rebuilt every frame: yaw plus a tilt swinging up to egik degrees.
			g.q = Quaternion.AngleAxis(g.egik * cs, egikEksen) * Quaternion.AngleAxis(g.yaw, Vector3.up) * g.taban;
			if (!Zemin(g.p, .3f, .33f + Mathf.Max(0f, -g.v.y) * dt, out var zr2, out var tur))
				return;
			// Hits further below the note than this frame's fall are ignored.
			if (zr2.point.y < g.p.y - 0.03f - Mathf.Max(0f, -g.v.y) * dt) return;
			if (tur == 4) { g.durum = 2; g.v = new Vector3(0f, -1.5f, 0f); return; }
			if (tur == 3) { g.durum = 1; g.dur = 0f; return; }
			g.p = zr2.point + zr2.normal * 0.012f;
			g.q = Quaternion.FromToRotation(g.q * Eksen(b.ince),
				Vector3.Dot(g.q * Eksen(b.ince), zr2.normal) >= 0f ? zr2.normal : -zr2.normal) * g.q;
			if (tur == 2 && bantVar)
			{
				g.sure = 99f; g.v = bantYon * bantHiz;
			}
			else
			{
				// A landed note rests 1 to 2 s before fading.
				g.durum = 3; g.dur = Random.Range(1f, 2f);
				g.v = Vector3.zero;
			}
		}

		/// <summary>
		/// Callers must iterate backwards or stop after the call, since the list shifts.
		/// </summary>
		private void Bitir(int i, Govde g, bool sessiz)
		{
			if (g.yaprak) YaprakSayi--;
			else DesteSayi--;
			govdeler.RemoveAt(i);
		}

		// -------------------------------------------------------------- cizim

		private void Ciz()
		{
			// Cesit basina ornekli cizim
			foreach (var liste in cizim.Values) liste.Clear();
			foreach (var g in govdeler)
			{
				int id = g.k * 4 + g.c;
				var b = Al(g.k, g.c);
				if (b == null) continue;
				if (!cizim.TryGetValue(id, out var liste))
				{
					liste = new List<Matrix4x4>();
					cizim[id] = liste;
				}
				liste.Add(Matrix4x4.TRS(g.p, g.q, Vector3.one * g.s) * b.K);
			}
			foreach (var kv in cizim)
			{
				if (kv.Value.Count == 0) continue;
				// A list exists only for keys whose Al returned a Bilgi, so this lookup is
				// non-null.
				var b = bilgiler[kv.Key];
				for (int i = 0; i < b.parca.Length && i < b.malz.Length; i++)
				{
					if (!b.parca[i] || !b.malz[i]) continue;
					var rp = new RenderParams(b.malz[i]) { shadowCastingMode = ShadowCastingMode.On,
						receiveShadows = true };
					for (int basla = 0; basla < kv.Value.Count; basla += 1000)
						Graphics.RenderMeshInstanced(rp, b.parca[i], 0, kv.Value,
							Mathf.Min(1000, kv.Value.Count - basla), basla);
				}
			}
		}

		/// <summary>
		/// This status line reports the counters, whether a belt was found, and DurmaSay in type
		/// order.
		/// </summary>
		public string Durum => $"deste {DesteSayi}, banknot {YaprakSayi}, yığına dönen {GeriKatilan}, " +
			$"hazneye düşen {Yutulan}, bant {(bantVar ? "var" : "yok")}, " +
			$"durma[diğer,yığın,bant,ızgara,hazne] {string.Join(",", DurmaSay)}";
	}
}
