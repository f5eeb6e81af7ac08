/*
 * Runs a drone that repeatedly picks a spot on the heap surface, flies there at cruise height,
 * digs, carries the load to the grid transform and reports its value to the game state. Update
 * steps a five-stage machine in asama, using the waypoint queue that Uc fills and Ilerle consumes.
 * LateUpdate draws the effects from the state Update leaves: rising pieces, the carried stack, the
 * drop animation, the beam and the ring. Kur must run first, since it sets the heap, grid, cruise
 * height and materials. OnDestroy removes the drone from Hediye and clears Ana if it points here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Ogutucu {
    public class DronTasiyici:MonoBehaviour {
        public static DronTasiyici Ana;
        public static readonly List<DronTasiyici> Hediye=new List<DronTasiyici>();
        /// <summary>
        /// When set, NoktaSec first tries one point jittered up to 1.5 units around it before
        /// sampling randomly.
        /// </summary>
        public static Vector3? DenemeNokta;
        public YiginCizici Yigin{get{return yigin;}}
        public Transform Agiz{get{return izgara;}}
        public bool hediyeDronu;
        public bool gidiyor;
        readonly Queue<Vector3> yol=new Queue<Vector3>();
        YiginCizici yigin;
        Transform izgara;
        Vector3 kazNokta;
        /// <summary>
        /// Stages: 0 pick a point, 1 fly to it, 2 hover then dig, 3 fly to the grid, 4 hover then
        /// deliver.
        /// </summary>
        int asama;
        float bekle;
        /// <summary>
        /// Distance from the pivot down to the lowest renderer bound, used as the nozzle point; Kur
        /// recomputes it and clamps it to 0.1–1.5.
        /// </summary>
        float altOfset=0.35f;
        float seyirY;
        long yukDeger;
        int yukKatman;
        Quaternion taban;
        static Material isinMalz,halkaMalz;
        Mesh isinMesh,halkaMesh;
        /// <summary>
        /// dokT is -1 while no drop animation runs, otherwise progress from 0 to 1.
        /// </summary>
        float isinGuc,yukselSayac,dokT=-1;
        int tasinan;
        /// <summary>
        /// Each entry holds start position, progress 0–1, spin and layer index.
        /// </summary>
        readonly List<(Vector3 p,float t,Quaternion r,int k)> yukselen=new List<(Vector3,float,Quaternion,int)>();
        Vector3 dokBas;
        AudioSource pervane;
        /// <summary>
        /// Negative until the per-drone pitch factor is first chosen.
        /// </summary>
        float pervaneSapma=-1;
        /// <summary>
        /// Example: pivot at y=5 and lowest bound at 4.6 give altOfset 0.4. The materials are
        /// static, built once and shared by all drones; without the shader both stay null and no
        /// beam is drawn. Cruise height is 1.2 above the heap top, lowered to 0.8 below any ceiling
        /// hit within 30 units above the heap centre.
        /// </summary>
        public void Kur(YiginCizici y,Transform iz){
            yigin=y;izgara=iz;
            taban=transform.rotation;
            var rs=GetComponentsInChildren<Renderer>();
            if(rs.Length>0){
                var sinir=rs[0].bounds;
                foreach(var r in rs)sinir.Encapsulate(r.bounds);
                altOfset=Mathf.Clamp(transform.position.y-sinir.min.y,0.1f,1.5f);
            }
            if(!isinMalz){
                var s=Resources.Load<Shader>("Efekt/KKParcacik");
                if(s){isinMalz=new Material(s){name="KK_DronIsin",renderQueue=3008};isinMalz.SetTexture("_MainTex",IsinDoku());}
                if(s){halkaMalz=new Material(s){name="KK_DronHalka",renderQueue=3007};halkaMalz.SetTexture("_MainTex",HalkaDoku());}
            }
            isinMesh=new Mesh{name="KK_DronIsin"};isinMesh.MarkDynamic();
            halkaMesh=new Mesh{name="KK_DronHalka"};halkaMesh.MarkDynamic();
            if(!hediyeDronu)Ana=this;
            var b=y.Hazir?y.Alan:new Bounds(transform.position,Vector3.one*10);
            seyirY=b.max.y+1.2f;
            RaycastHit rh;
            if(Physics.Raycast(new Vector3(b.center.x,b.max.y+0.2f,b.center.z),Vector3.up,out rh,30,Physics.DefaultRaycastLayers,QueryTriggerInteraction.Ignore))
                seyirY=Mathf.Min(seyirY,rh.point.y-0.8f);
        }
        /// <summary>
        /// Route: climb to cruise height (never lower than the current height), cross horizontally,
        /// then go to the target. Example: y=3, seyirY=6 gives (px,6,pz), (hx,6,hz), hedef.
        /// </summary>
        void Uc(Vector3 hedef){
            var p=transform.position;
            yol.Clear();
            yol.Enqueue(new Vector3(p.x,Mathf.Max(p.y,seyirY),p.z));
            yol.Enqueue(new Vector3(hedef.x,Mathf.Max(p.y,seyirY),hedef.z));
            yol.Enqueue(hedef);
        }
        /// <summary>
        /// Moves toward the front waypoint at hiz units per second and drops it once within 0.05
        /// units; returns true when the queue is empty. Yaw turns toward the horizontal direction
        /// composed with taban, so the model keeps its starting orientation offset. Turning is
        /// skipped under 0.2 units of horizontal distance, as on the vertical legs.
        /// </summary>
        bool Ilerle(float hiz){
            if(yol.Count==0)return true;
            var hedef=yol.Peek();
            var yon=hedef-transform.position;
            var yatay=new Vector3(yon.x,0,yon.z);
            if(yatay.sqrMagnitude>0.04f)
                transform.rotation=Quaternion.Slerp(transform.rotation,Quaternion.LookRotation(yatay)*Quaternion.Inverse(Quaternion.LookRotation(Vector3.forward))*taban,Time.deltaTime*3);
            transform.position=Vector3.MoveTowards(transform.position,hedef,hiz*Time.deltaTime);
            if((transform.position-hedef).sqrMagnitude<0.0025f)yol.Dequeue();
            return yol.Count==0;
        }
        /// <summary>
        /// Returns false without ground. A point is accepted only if its surface is over 0.2 above
        /// tabanY. Random samples stay inside the middle 70% of the heap bounds: x from 0 to 10
        /// gives 1.5–8.5.
        /// </summary>
        bool NoktaSec(){
            if(!yigin.zemin)return false;
            var b=yigin.Alan;
            if(DenemeNokta.HasValue){
                var n=DenemeNokta.Value+new Vector3(UnityEngine.Random.Range(-1.5f,1.5f),0,UnityEngine.Random.Range(-1.5f,1.5f));
                n.y=yigin.Yuzey(n);
                if(n.y>yigin.tabanY+0.2f){kazNokta=n;return true;}
            }
            for(int i=0;i<8;i++){
                var n=new Vector3(
                    UnityEngine.Random.Range(b.min.x+b.size.x*0.15f,b.max.x-b.size.x*0.15f),0,
                    UnityEngine.Random.Range(b.min.z+b.size.z*0.15f,b.max.z-b.size.z*0.15f));
                n.y=yigin.Yuzey(n);
                if(n.y>yigin.tabanY+0.2f){kazNokta=n;return true;}
            }
            return false;
        }
        void OnDestroy(){Hediye.Remove(this);if(Ana==this)Ana=null;if(isinMesh)Destroy(isinMesh);if(halkaMesh)Destroy(halkaMesh);}
        /// <summary>
        /// Alpha ring: a Gaussian peak at radius 0.72 with width 0.10, plus a fill of 0.45·(1−r),
        /// zero outside the unit circle. At r=0.72 this is 1.126, clamped to 1.
        /// </summary>
        static Texture2D HalkaDoku(){
            const int N=96;
            var d=new Texture2D(N,N,TextureFormat.RGBA32,true){wrapMode=TextureWrapMode.Clamp,name="KK_DronHalkaDoku"};
            var px=new Color32[N*N];
            for(int y=0;y<N;y++)
                for(int x=0;x<N;x++){
                    float u=((x+0.5f)/N)*2-1,v=((y+0.5f)/N)*2-1;
                    float r=Mathf.Sqrt(u*u+v*v);
                    float a=r>=1?0:Mathf.Clamp01(Mathf.Exp(-Mathf.Pow((r-0.72f)/0.10f,2))+(1-r)*0.45f);
                    px[y*N+x]=new Color32(255,255,255,(byte)(a*255));
                }
            d.SetPixels32(px);d.Apply(true,true);return d;
        }
        /// <summary>
        /// 64×4 strip with identical rows: a central glow of 0.7·exp(−3.2u²) plus bright bands near
        /// |u|=0.8, so the beam has soft edges.
        /// </summary>
        static Texture2D IsinDoku(){
            const int N=64;
            var d=new Texture2D(N,4,TextureFormat.RGBA32,false){wrapMode=TextureWrapMode.Clamp,name="KK_DronIsinDoku"};
            var px=new Color32[N*4];
            for(int x=0;x<N;x++){
                float u=((x+0.5f)/N)*2-1;
                float a=Mathf.Clamp01(Mathf.Exp(-u*u*3.2f)*0.7f+Mathf.Exp(-Mathf.Pow((Mathf.Abs(u)-0.8f)/0.12f,2))*0.6f);
                for(int y=0;y<4;y++)px[y*N+x]=new Color32(255,255,255,(byte)(a*255));
            }
            d.SetPixels32(px);d.Apply(false,true);return d;
        }
        /// <summary>
        /// Clears only the load value, stage and route; tasinan, dokT and the effects are left as
        /// they are.
        /// </summary>
        public void Sifirla(){yukDeger=0;asama=0;yol.Clear();}
        void LateUpdate(){
            if(!yigin||yigin.katman==null||yigin.katman.Length==0)return;
            float dt=Time.deltaTime;
            bool kazZamani=asama==2&&!gidiyor;
            // Beam strength fades in at 4 per second while digging and out at 2.5 per second.
            isinGuc=Mathf.MoveTowards(isinGuc,kazZamani?1:0,dt*(kazZamani?4:2.5f));
            var ucYeri=transform.position-Vector3.up*altOfset;
            int ki=Mathf.Clamp(yigin.KatmanAt(kazNokta.y),0,yigin.katman.Length-1);
            if(kazZamani){
                // Spawns 9 pieces per second; the accumulator carries fractions across frames.
                yukselSayac+=dt*9;
                while(yukselSayac>=1){
                    yukselSayac--;
                    var a=UnityEngine.Random.Range(0,Mathf.PI*2);
                    var yc=UnityEngine.Random.Range(0.1f,0.8f);
                    var v=kazNokta+new Vector3(Mathf.Cos(a)*yc,0,Mathf.Sin(a)*yc);
                    v.y=yigin.Yuzey(v)+0.05f;
                    yukselen.Add((v,0,Quaternion.Euler(UnityEngine.Random.Range(-30f,30f),UnityEngine.Random.Range(0f,360),UnityEngine.Random.Range(-30f,30f)),ki));
                }
            }
            // Iterates backward so RemoveAt skips nothing. Each piece lasts 0.65 s; squaring t
            // eases it in, the 0.12 spiral shrinks to zero at the nozzle, and scale goes from 0.8
            // to 0.3.
            for(int i=yukselen.Count-1;i>=0;i--){
                var p=yukselen[i];p.t+=dt/0.65f;
                if(p.t>=1){yukselen.RemoveAt(i);continue;}
                yukselen[i]=p;
                float t=p.t*p.t;
                var y=Vector3.Lerp(p.p,ucYeri,t)+new Vector3(Mathf.Sin(p.t*9+i),0,Mathf.Cos(p.t*9+i))*0.12f*(1-t);
                DesteCiz(p.k,y,p.r*Quaternion.Euler(0,p.t*400,0),Mathf.Lerp(0.8f,0.3f,t));
            }
            var egim=Quaternion.Euler(0,transform.eulerAngles.y,0);
            // Carried pieces show only in stages 3 and 4, stacked 0.09 apart with each turned 37°
            // more.
            if(tasinan>0){
                if(asama==3||asama==4){
                    if(!gidiyor)
                        for(int i=0;i<tasinan;i++)
                            DesteCiz(yukKatman,ucYeri-Vector3.up*(0.12f+i*0.09f),egim*Quaternion.Euler(0,i*37,0),0.75f);
                }
            }
            // A 0.5 s drop from dokBas to the grid (or 2 units below if there is none). Each piece
            // lags by 0.05 of progress: at dokT=0.5, piece 2 gets t=0.5, squared to 0.25. At the
            // end tasinan resets to 0.
            if(dokT>=0){
                dokT+=dt/0.5f;
                if(dokT>=1){dokT=-1;tasinan=0;}
                else{
                    var bit=izgara?izgara.position:dokBas-Vector3.up*2;
                    for(int i=0;i<tasinan;i++){
                        float t=Mathf.Clamp01(dokT*1.2f-i*0.05f);t*=t;
                        DesteCiz(yukKatman,Vector3.Lerp(dokBas-Vector3.up*(altOfset+0.12f+i*0.09f),bit+Vector3.up*0.3f,t),
                            egim*Quaternion.Euler(t*200,i*37,t*120),0.75f*(1-0.6f*t));
                    }
                }
            }
            if(isinGuc>0.01f&&isinMalz)IsinCiz(ucYeri,kazNokta);
        }
        /// <summary>
        /// Draws the first variety of layer k through the layer's template matrix, scaled by o. It
        /// returns silently if the variety, meshes, materials or template are missing. Submeshes
        /// pair with materials by index, up to the shorter array.
        /// </summary>
        void DesteCiz(int k,Vector3 p,Quaternion r,float o){
            k=Mathf.Clamp(k,0,yigin.katman.Length-1);
            var cs=yigin.katman[k].cesit[0];
            Matrix4x4 kalip;
            if(cs==null||cs.parca==null||cs.malzeme==null||!yigin.Kalip(k,0,out kalip))return;
            var m=Matrix4x4.TRS(p,r,Vector3.one*o)*kalip;
            for(int i=0;i<cs.parca.Length&&i<cs.malzeme.Length;i++)
                if(cs.parca[i]&&cs.malzeme[i]){
                    var rp=new RenderParams(cs.malzeme[i])
                        {shadowCastingMode=ShadowCastingMode.Off,receiveShadows=true};
                    Graphics.RenderMesh(ref rp,cs.parca[i],0,m);
                }
        }
        /// <summary>
        /// Beam quad faces the camera: its width vector is perpendicular to the view in the
        /// horizontal plane, falling back to right when the camera is directly above. Half-width is
        /// 0.95 at the ground and 0.28 at the nozzle, and the top alpha pulses. The ring spins at
        /// 90° per second, 0.08 above the surface, with radius about 1.05 scaled by beam strength.
        /// </summary>
        void IsinCiz(Vector3 ust,Vector3 alt){
            var cam=Camera.main;if(!cam)return;
            var yan=Vector3.Cross(Vector3.up,ust-cam.transform.position);yan.y=0;
            yan=yan.sqrMagnitude>1e-4f?yan.normalized:Vector3.right;
            float k=0.85f+0.15f*Mathf.Sin(Time.time*8);
            var tepe=new Color(0.5f,1f,0.84f,0.85f*isinGuc*k);
            var dip=new Color(0.5f,1f,0.84f,0.42f*isinGuc);
            isinMesh.Clear();
            isinMesh.vertices=new[]{alt-yan*0.95f,alt+yan*0.95f,ust+yan*0.28f,ust-yan*0.28f};
            isinMesh.colors=new[]{dip,dip,tepe,tepe};
            isinMesh.uv=new[]{new Vector2(0,0),new Vector2(1,0),new Vector2(1,1),new Vector2(0,1)};
            isinMesh.triangles=new[]{0,1,2,0,2,3};
            isinMesh.RecalculateBounds();
            var rp=new RenderParams(isinMalz)
                {shadowCastingMode=ShadowCastingMode.Off,receiveShadows=false};
            Graphics.RenderMesh(ref rp,isinMesh,0,Matrix4x4.identity);
            if(!halkaMalz)return;
            float r=(1.05f+0.1f*Mathf.Sin(Time.time*6))*isinGuc;
            var qa=Quaternion.Euler(0,Time.time*90,0);
            Vector3 s=qa*Vector3.right*r,f=qa*Vector3.forward*r;
            var zeminY=yigin.Yuzey(alt)+0.08f;
            var m=new Vector3(alt.x,zeminY,alt.z);
            var hal=new Color(0.5f,1f,0.84f,0.8f*isinGuc*k);
            halkaMesh.Clear();
            halkaMesh.vertices=new[]{m-s-f,m+s-f,m+s+f,m-s+f};
            halkaMesh.colors=new[]{hal,hal,hal,hal};
            halkaMesh.uv=new[]{new Vector2(0,0),new Vector2(1,0),new Vector2(1,1),new Vector2(0,1)};
            halkaMesh.triangles=new[]{0,2,1,0,3,2};
            halkaMesh.RecalculateBounds();
            rp=new RenderParams(halkaMalz){shadowCastingMode=ShadowCastingMode.Off,receiveShadows=false};
            Graphics.RenderMesh(ref rp,halkaMesh,0,Matrix4x4.identity);
        }
        /// <summary>
        /// Creates the loop lazily once Ses.Ornek exists. Volume is 0.1/sqrt(1+0.6·gifts) times the
        /// setting, so 5 gifts halve it. Pitch varies ±8% per drone and drops 6% while carrying.
        /// </summary>
        void PervaneSesi(bool calisiyor){
            if(!pervane&&Ses.Ornek)pervane=Ses.Dongu("dron_dongu",transform,3f,32f);
            if(!pervane)return;
            if(pervaneSapma<0)pervaneSapma=UnityEngine.Random.Range(0.92f,1.08f);
            float h=calisiyor
                ?0.1f/Mathf.Sqrt(1+Hediye.Count*0.6f)*SesAyar.Dongu("dron_dongu"):0;
            pervane.volume=Mathf.MoveTowards(pervane.volume,h,Time.deltaTime*1.5f);
            pervane.pitch=pervaneSapma*(tasinan>0?0.94f:1);
        }
        void Update(){
            if(gidiyor){
                if(pervane)pervane.volume=Mathf.MoveTowards(pervane.volume,0,Time.deltaTime);
                // Rises at 6 per second and shrinks at 0.6 per second, so from scale 1 it is
                // destroyed after about 1.65 s.
                transform.position+=Vector3.up*6f*Time.deltaTime;
                transform.localScale=Vector3.MoveTowards(transform.localScale,Vector3.zero,Time.deltaTime*0.6f);
                if(transform.localScale.x<=0.01f)Destroy(gameObject);
                return;
            }
            int sv=OyunDurumu.Sv("dron");
            // Gift drones work at level 2–3 whatever the upgrade level is, including 0.
            if(hediyeDronu)sv=Mathf.Clamp(sv,2,3);
            PervaneSesi(sv>0&&OyunDurumu.Kalan>0);
            if(sv<=0||OyunDurumu.Kalan<=0)return;
            float hiz=5f+sv*1.2f;
            switch(asama){
                case 0:if(NoktaSec()){Uc(kazNokta+Vector3.up*2.2f);asama=1;}break;
                case 1:if(Ilerle(hiz)){bekle=1.1f;asama=2;}break;
                case 2:
                    bekle-=Time.deltaTime;
                    if(bekle>0)break;
                    var kap=OyunDurumu.DronYuk(sv);
                    // Piece count is kap/16000, rounded and clamped to 3–60: 320000 gives 20. The
                    // dig radius is then 0.45+0.55·(17/57) ≈ 0.61.
                    int gelen=Mathf.Clamp(Mathf.RoundToInt(kap/16000f),3,60);
                    var kz=yigin.Kaz(kazNokta,Mathf.Lerp(0.45f,1f,Mathf.InverseLerp(3,60,gelen)),0.08f,gelen);
                    // The load counts only if the dig returned pieces or value; the visible stack
                    // is 2+sv, clamped to 3–7.
                    yukDeger=kz.deste>0||kz.deger>0?kap:0;
                    yukKatman=kz.katman;
                    tasinan=yukDeger>0?Mathf.Clamp(2+sv,3,7):0;
                    // Without a grid the route stays empty, so stage 3 finishes on its first
                    // frame.
                    if(izgara)Uc(izgara.position+Vector3.up*2.6f);
                    asama=3;break;
                case 3:if(Ilerle(hiz)){bekle=0.8f;asama=4;}break;
                case 4:
                    bekle-=Time.deltaTime;
                    if(bekle>0)break;
                    // While locked, the drone stays in stage 4 and retries every frame.
                    if(!OyunDurumu.Kilitli){
                        if(yukDeger>0)OyunDurumu.DronOgut(yukDeger,yukKatman);
                        if(tasinan>0){dokT=0;dokBas=transform.position;}
                        yukDeger=0;asama=0;
                    }
                    break;
            }
        }
    }
}
