/*
 * An upgrade costs tabanBedel·carpan^seviye·bedelKat, at least 1. It is complete at enCok and
 * locked while the required upgrade gerek is level zero.
 */
using System;

namespace Ogutucu {
    public class Yetenek {
        public string kimlik,ad,aciklama,gerek;
        public int seviye,enCok;
        public long tabanBedel;
        public float carpan;
        public long Bedel{get{return Math.Max(1,(long)(tabanBedel*Math.Pow(carpan,seviye)*OyunAyar.Oran("bedelKat")));}}
        public bool Tamam{get{return seviye>=enCok;}}
        public bool Kilitli{get{return !string.IsNullOrEmpty(gerek)&&OyunDurumu.Sv(gerek)<=0;}}
    }
}
