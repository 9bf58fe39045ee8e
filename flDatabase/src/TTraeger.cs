/*
 * Defines two database entities, a course provider (TTraeger) and a language course (TKurs). Each
 * one loads its columns from a prepared statement in GetLoadFields order, writes them back inside
 * a GetDB/ReleaseDB pair, and exchanges values with a grid row through WerteLaden and
 * WerteSpeichern. It also supplies print placeholders. TKurs keeps its weekdays as a bit mask and
 * its countries of origin as a pipe-separated string. It checks the start level against the target
 * level, chooses waiting-list candidates, and enrolls them with optional mail to their carers.
 * Removing a course removes its participants first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;
using flInterface;
using DBTools;

namespace flDatabase
{
    public class TTraeger : DBObjekt, ITraeger
    {
        public string Name { get; set; }
        public string Strasse { get; set; }
        public string PLZ { get; set; }
        public string Ort { get; set; }
        public IPerson zHd { get; set; }

        public TTraeger(int id)
        {
            this.id = id;
        }

        /// <summary>
        /// Load reads the values by position, so this column order must match the order of the
        /// GetVal calls in Load.
        /// </summary>
        public override string GetLoadFields() { return "id,Name,Strasse,Plz,Ort,zHd"; }

        /// <summary>
        /// With a null statement, no columns are read and the contact person is looked up with id
        /// 0.
        /// </summary>
        public override void Load(IFlueMa fm, PreparedStatement ps)
        {
            SetLoadMarker(fm);
            int _zHd = 0;
            if ( ps != null)
            {
                BeginRead();
                int idx = 0;
                id = ps.GetValInt(idx++);
                Name = Read<string>("Name", ps.GetValString(idx++), false);
                Strasse = Read<string>("Strasse", ps.GetValString(idx++), false);
                PLZ = Read<string>("Plz", ps.GetValString(idx++), false);
                Ort = Read<string>("Ort", ps.GetValString(idx++), false);
                _zHd = Read<int>("zHd", ps.GetValInt(idx++), true);
            }
            // The contact person is stored as an id and is resolved into an object only after the
            // row has been read.
            zHd = fm.GetItem<TPerson>(_zHd);
        }

        public override void DatenSpeichern(IFlueMa fm)
        {
            // Every Update call runs while the database is held. The finally block releases it
            // even if an update fails.
            fm.GetDB();
            try
            {
                BeginUpdate(fm);
                Update("Name", Name, false, true);
                Update("Strasse", Strasse, false, true);
                Update("Plz", PLZ, false, true);
                Update("Ort", Ort, false, true);
                Update("zHd", zHd, false);
                EndUpdate();
            }
            finally
            {
                fm.ReleaseDB();
            }
        }

        public override string ToString()
        {
            return string.Format("Träger {0}",Name);
        }

        /// <summary>
        /// Reading starts at o[1], so o[0] is skipped. The order must match the values that
        /// WerteLaden writes.
        /// </summary>
        public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx)
        {
            idx = 1;
            Name = WertSpeichern(o[idx++], Name, ref up);
            Strasse = WertSpeichern(o[idx++], Strasse, ref up);
            PLZ = WertSpeichern(o[idx++], PLZ, ref up);
            Ort = WertSpeichern(o[idx++], Ort, ref up);
            // The contact person comes from the grid as text and is resolved with FindPerson
            // before it is compared with the current value.
            zHd = WertSpeichern<IPerson>(fm.FindPerson(o[idx++].NoNull()), zHd, ref up);
        }

        public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
        {
            row[idx++] = Name;
            row[idx++] = Strasse;
            row[idx++] = PLZ;
            row[idx++] = Ort;
            row[idx++] = zHd?.NameVorname;
        }

        public IKurs[] GetKurse(IFlueMa fm, bool laufende)
        {
            fm.GetDB();
            try
            {
                var fm2 = (TFlueMa)fm;
                // For running courses, only those without an end date or ending today or later are
                // returned. Both variants are sorted by start date and then by title.
                return fm2.GetAll<IKurs>(laufende ? "Traeger=? AND (Ende IS NULL OR Ende>=CURRENT_DATE)" : "Traeger=?", "Anfang,Bezeichnung", id);
            } finally
            {
                fm.ReleaseDB();
            }
        }

        public override DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false)
        {
            var res = new List<DruckPlatzhalter>();
            res.Add(DruckPlatzhalter.Create(prefix + "Name", Name));
            res.Add(DruckPlatzhalter.Create(prefix + "Straße",Strasse));
            res.Add(DruckPlatzhalter.Create(prefix + "PLZ", PLZ));
            res.Add(DruckPlatzhalter.Create(prefix + "Ort", Ort));
            // Without a contact person, an empty TPerson(0) still supplies the "zHd_"
            // placeholders, so templates that use them keep the same set of names.
            res.AddRange((zHd ?? new TPerson(0)).GetPlatzhalter(fm, prefix + "zHd_", Stichtag, pIndex, dummies));
            AddDynPlatzhalter(fm, res, prefix, pIndex, DynBereiche.None);
            return FinalizePlatzhalter(res);
        }

    }

    public class TKurs : DBObjekt, IKurs
    {
        public ITraeger Traeger { get; set; }
        public IPerson Dozent { get; set; }
        public string Bezeichnung { get; set; }
        public string Ortsangabe { get; set; }
        public DateTime? Anfang { get; set; }
        public DateTime? Ende { get; set; }
        public int WochenTage { get; set; }
        public DateTime? AnfangsZeit { get; set; }
        public DateTime? EndZeit { get; set; }
        public int Plaetze { get; set; }
        public string SprachNiveau { get; set; }
        public string ZielNiveau { get; set; }
        public string Material { get; set; }
        public string[] HerkunftsLaender { get; set; }
        public double? Gebuehr { get; set; }

        /// <summary>
        /// Combines the title and id, for example "Deutsch A1 - #12", so that courses with the same
        /// title can be told apart.
        /// </summary>
        public string Kennung
        {
            get
            {
                return string.Format("{0} - #{1}",Bezeichnung,id);
            }
        }

        public override string ToString()
        {
            return "Kurs: "+Bezeichnung;
        }

        /// <summary>
        /// WochenTage is a bit mask from Monday=1 to Sunday=64. For example, 21 (1+4+16) gives
        /// Montag, Mittwoch and Freitag. WochenTageStr below uses the same bits for short names.
        /// </summary>
        public string[] WochenTageString
        {
            get
            {
                var l = new List<string>();
                if ((WochenTage & 1) != 0)
                    l.Add("Montag");
                if ((WochenTage & 2) != 0)
                    l.Add("Dienstag");
                if ((WochenTage & 4) != 0)
                    l.Add("Mittwoch");
                if ((WochenTage & 8) != 0)
                    l.Add("Donnerstag");
                if ((WochenTage & 16) != 0)
                    l.Add("Freitag");
                if ((WochenTage & 32) != 0)
                    l.Add("Samstag");
                if ((WochenTage & 64) != 0)
                    l.Add("Sonntag");
                return l.ToArray();

            }
        }

        public string[] WochenTageStr
        {
            get
            {
                var l = new List<string>();
                if ((WochenTage & 1) != 0)
                    l.Add("Mo");
                if ((WochenTage & 2) != 0)
                    l.Add("Di");
                if ((WochenTage & 4) != 0)
                    l.Add("Mi");
                if ((WochenTage & 8) != 0)
                    l.Add("Do");
                if ((WochenTage & 16) != 0)
                    l.Add("Fr");
                if ((WochenTage & 32) != 0)
                    l.Add("Sa");
                if ((WochenTage & 64) != 0)
                    l.Add("So");
                return l.ToArray();

            }
        }

        public TKurs(int id)
        {
            this.id = id;
        }

        public override string GetLoadFields() { return "id,Traeger,Dozent,Bezeichnung,Ortsangabe,Anfang,Ende,WochenTage,AnfangsZeit,EndZeit,Plaetze,SprachNiveau,ZielNiveau,Material,HerkunftsLaender,Gebuehr"; }

        /// <summary>
        /// The fields are read in GetLoadFields order. The provider and lecturer ids are resolved
        /// through GetItem after the read, so with a null statement both are looked up with id 0.
        /// </summary>
        public override void Load(IFlueMa fm, PreparedStatement ps)
        {
            SetLoadMarker(fm);
            int tid = 0, did = 0;
            if ( ps != null)
            {
                BeginRead();
                int idx = 0;
                id = ps.GetValInt(idx++);
                tid = Read<int>("Traeger", ps.GetValInt(idx++), true);
                did = Read<int>("Dozent", ps.GetValInt(idx++), true);
                Bezeichnung = Read<string>("Bezeichnung", ps.GetValString(idx++), false);
                Ortsangabe = Read<string>("Ortsangabe", ps.GetValString(idx++), false);
                Anfang = Read<DateTime?>("Anfang", ps.GetValDateNull(idx++), false);
                Ende = Read<DateTime?>("Ende", ps.GetValDateNull(idx++), false);
                WochenTage = Read<int>("WochenTage", ps.GetValInt(idx++), false);
                AnfangsZeit = Read<DateTime?>("AnfangsZeit", ps.GetValTimeNull(idx++), false);
                EndZeit = Read<DateTime?>("EndZeit", ps.GetValTimeNull(idx++), false);
                Plaetze = Read<int>("Plaetze", ps.GetValInt(idx++), false);
                SprachNiveau = Read<string>("SprachNiveau", ps.GetValString(idx++), false);
                ZielNiveau = Read<string>("ZielNiveau", ps.GetValString(idx++), false);
                Material = Read<string>("Material", ps.GetValString(idx++), false);
                var tmp = Read<string>("HerkunftsLaender", ps.GetValString(idx++), false);
                // A blank country string is stored as null, not as an empty array.
                HerkunftsLaender = string.IsNullOrWhiteSpace(tmp) ? null : tmp.Split(new char[] { '|' });
                Gebuehr = Read<double?>("Gebuehr", ps.GetValDoubleNull(idx++), false);
            }
            Traeger = fm.GetItem<TTraeger>(tid);
            Dozent = fm.GetItem<TPerson>(did);
        }

        public override void DatenSpeichern(IFlueMa fm)
        {
            fm.GetDB();
            try
            {
                BeginUpdate(fm);
                Update("Traeger", Traeger, false);
                Update("Dozent", Dozent, false);
                Update("Bezeichnung", Bezeichnung, false, true);
                Update("Ortsangabe", Ortsangabe, false, true);
                Update("Anfang", Anfang, false, true);
                Update("Ende", Ende, false, true);
                Update("WochenTage", WochenTage, false, true);
                Update("AnfangsZeit", AnfangsZeit, false, true);
                Update("EndZeit", EndZeit, false, true);
                Update("Plaetze", Plaetze, false, true);
                Update("SprachNiveau", SprachNiveau, false, true);
                Update("ZielNiveau", ZielNiveau, false, true);
                Update("Material", Material, false, true);
                // Countries are sorted and adjacent duplicates are removed before joining. For
                // example, ["SY", "AF", "SY"] is saved as "AF|SY".
                if ( HerkunftsLaender != null )
                {
                    var l = new List<string>(HerkunftsLaender);
                    l.Sort();
                    for ( int i=l.Count-1;i>0;i--)
                    {
                        if (l[i] == l[i - 1])
                            l.RemoveAt(i);
                    }
                    Update("HerkunftsLaender",string.Join("|", l), false, true);
                } else Update("HerkunftsLaender", null as string, false, true);
                Update("Gebuehr", Gebuehr, false, true);
                EndUpdate();
            }
            finally
            {
                fm.ReleaseDB();
            }
        }

        /// <summary>
        /// Reads values in the order WerteLaden writes them, from o[1]. The provider is not part of
        /// the grid row.
        /// </summary>
        public override void WerteSpeichern(object[] o, IFlueMa fm, ref bool up, out int idx)
        {
            idx = 1;
            Bezeichnung = WertSpeichern(o[idx++], Bezeichnung, ref up);
            Ortsangabe = WertSpeichern(o[idx++], Ortsangabe, ref up);
            Anfang = WertSpeichern(o[idx++], Anfang, ref up);
            Ende = WertSpeichern(o[idx++], Ende, ref up);
            SprachNiveau = WertSpeichern(o[idx++], SprachNiveau, ref up);
            WochenTage = WertSpeichern(o[idx++], WochenTage, ref up);
            AnfangsZeit = WertSpeichern(o[idx++], AnfangsZeit, ref up);
            EndZeit = WertSpeichern(o[idx++], EndZeit, ref up);
            Plaetze = WertSpeichern(o[idx++], Plaetze, ref up);
            ZielNiveau = WertSpeichern(o[idx++], ZielNiveau, ref up);
            Material = WertSpeichern(o[idx++], Material, ref up);
            HerkunftsLaender = WertSpeichern(o[idx++], HerkunftsLaender, ref up);
            Gebuehr = WertSpeichern(o[idx++], Gebuehr, ref up);
            // Skips the "#id" column that WerteLaden writes before the lecturer.
            idx++;
            var nd = fm.FindPerson(o[idx++].NoNull());
            // The lecturer is replaced and the row is marked changed when only one of them is null
            // or when they are different objects.
            if ( (nd == null) != (Dozent == null) || nd != Dozent)
            {
                up = true;
                Dozent = nd;
            }
        }

        public override void WerteLaden(object[] row, IFlueMa fm, ref int idx)
        {
            row[idx++] = Bezeichnung;
            row[idx++] = Ortsangabe;
            row[idx++] = Anfang.ShortDate();
            row[idx++] = Ende.ShortDate();
            row[idx++] = SprachNiveau;
            row[idx++] = WochenTage;
            row[idx++] = AnfangsZeit.ShortTime();
            row[idx++] = EndZeit.ShortTime();
            row[idx++] = Plaetze;
            row[idx++] = ZielNiveau;
            row[idx++] = Material;
            row[idx++] = HerkunftsLaender == null ? "" : string.Join("|", HerkunftsLaender);
            row[idx++] = Gebuehr;
            row[idx++] = string.Format("#{0}", id);
            row[idx++] = Dozent?.NameVorname;
        }

        /// <summary>
        /// Returns the level's position in the ordered list plus one, for example "A1" gives 3 and
        /// "B1" gives 9. Blank or unknown levels give 0. Input is upper-cased and trimmed before
        /// the lookup.
        /// </summary>
        private int GetNiveau(string s)
        {
            if (string.IsNullOrWhiteSpace(s))
                return 0;
            return Array.IndexOf(new string[] { "V", "A1/1", "A1", "A1/2", "A2/1", "A2", "A2/2", "B1/1", "B1", "B1/2", "B2/1", "B2", "B2/2", "C1/1", "C1", "C1/2", "C2/1", "C2", "C2/2" },s.ToUpper().Trim())+1;
        }

        public override bool PlausiCheck(IFlueMa fm , out string msg)
        {
            var q = GetNiveau(SprachNiveau);
            var z = GetNiveau(ZielNiveau);
            // The check applies only when both levels are known. The start level must be lower
            // than the target. For example, start "B1" (9) with target "A2" (6) returns true with
            // a message. Otherwise the base check decides.
            if (q != 0 && z != 0 && q >= z)
            {
                msg = "Das Sprachniveau '" + SprachNiveau + "' passt nicht zum Zielniveau '" + ZielNiveau + "'.";
                return true;
            }
            return base.PlausiCheck(fm,out msg);
        }

        /// <summary>
        /// Uses the same bits as WochenTageString, from Monday=1 to Sunday=64.
        /// </summary>
        public bool HatTag(DayOfWeek d)
        {
            switch(d)
            {
                case DayOfWeek.Monday:
                    return (WochenTage & 1) != 0;
                case DayOfWeek.Tuesday:
                    return (WochenTage & 2) != 0;
                case DayOfWeek.Wednesday:
                    return (WochenTage & 4) != 0;
                case DayOfWeek.Thursday:
                    return (WochenTage & 8) != 0;
                case DayOfWeek.Friday:
                    return (WochenTage & 16) != 0;
                case DayOfWeek.Saturday:
                    return (WochenTage & 32) != 0;
                case DayOfWeek.Sunday:
                    return (WochenTage & 64) != 0;
                default:
                    return false;
            }
        }

        public override void Remove(IFlueMa fm, bool HardDelete = false)
        {
            // Each participant entry is removed before the course, with the same HardDelete
            // setting.
            foreach(var ft in GetTeilnehmer(fm))
            {
                ft.Remove(fm, HardDelete);
            }
            base.Remove(fm, HardDelete);
        }

        public IFluechtlingKurs[] GetTeilnehmer(IFlueMa fm)
        {
            var l = new List<IFluechtlingKurs>();
            fm.GetDB();
            try
            {
                l.AddRange(((TFlueMa)fm).GetAll<IFluechtlingKurs>("Kurs=?",null, id));
                // Participants are sorted by the refugee's name. string.Compare puts entries
                // without a refugee or name first.
                l.Sort((x, y) => string.Compare(x.Fluechtling?.NameVorname, y.Fluechtling?.NameVorname));
            } finally
            {
                fm.ReleaseDB();
            }
            return l.ToArray();
        }

        /// <summary>
        /// Returns null when no refugee list is available. Otherwise it returns refugees who are on
        /// the waiting list and whose waiting date has already been reached. Each one must also
        /// match a listed country, or the course must list no countries, and must have exactly the
        /// same language level as the course.
        /// </summary>
        public IFluechtling[] GetKandidaten(IFlueMa fm)
        {
            var l = fm.GetFluechtlinge(DateTime.Today);
            if (l == null)
                return null;
            var r = new List<IFluechtling>();
            foreach(var f in l)
            {
                if (f.AufWarteliste.GetBool())
                {
                    if (f.WarteListeAb != null && f.WarteListeAb <= DateTime.Now)
                    {
                        if (f.Nationalitaet.In(HerkunftsLaender) || HerkunftsLaender == null || HerkunftsLaender.Length == 0)
                        {
                            if (f.SprachNiveau == SprachNiveau)
                                r.Add(f);
                        }
                    }
                }
            }
            // The earliest waiting date comes first. The filter above has already ensured that
            // every candidate has a date.
            r.Sort((x, y) => x.WarteListeAb.Value.CompareTo(y.WarteListeAb));
            return r.ToArray();
        }

        /// <summary>
        /// For each refugee, an enrollment is created with the course's dates and saved. If
        /// requested, each carer with a non-blank address gets the "SprachkursZuordnung" mail with
        /// the enrollment as "kt". Last, the refugee is taken off the waiting list and saved.
        /// </summary>
        public void FluechtlingeAnmelden(IFlueMa fm, IFluechtling[] lst, bool BetreuerBenachrichtigen)
        {
            foreach(var f in lst)
            {
                var ft = fm.NewItem<TFluechtlingKurs>();
                ft.Fluechtling = f;
                ft.Kurs = this;
                ft.DatumVon = Anfang;
                ft.DatumBis = Ende;
                ft.DatenSpeichern(fm);
                if ( BetreuerBenachrichtigen)
                {
                    var r = new SDict<string, object>();
                    r["kt"] = ft;
                    foreach (var p in f.GetBetreuer(fm))
                        if (!string.IsNullOrWhiteSpace(p.eMail))
                            fm.SendMailTemplate(null, new string[] { p.eMail }, "SprachkursZuordnung", null, r);
                }
                f.AufWarteliste = false;
                f.DatenSpeichern(fm);
            }
        }

        public override DruckPlatzhalter[] GetPlatzhalter(IFlueMa fm, string prefix, DateTime? Stichtag, PlatzhalterIndex pIndex, bool dummies = false)
        {
            var res = new List<DruckPlatzhalter>();
            res.Add(DruckPlatzhalter.Create(prefix + "Anfang", Anfang.ShortDate()));
            res.Add(DruckPlatzhalter.Create(prefix + "AnfangsZeit", AnfangsZeit.ShortTime()));
            res.Add(DruckPlatzhalter.Create(prefix + "Ende", Ende.ShortDate()));
            res.Add(DruckPlatzhalter.Create(prefix + "EndZeit", EndZeit.ShortTime()));
            res.Add(DruckPlatzhalter.Create(prefix + "Bezeichnung", Bezeichnung));
            res.Add(DruckPlatzhalter.Create(prefix + "Wochentage", string.Join(",", WochenTageString)));
            res.Add(DruckPlatzhalter.Create(prefix + "ZielNiveau", ZielNiveau));
            res.Add(DruckPlatzhalter.Create(prefix + "Ortsangabe", Ortsangabe));
            res.Add(DruckPlatzhalter.Create(prefix + "Plaetze", Plaetze.ToString()));
            res.Add(DruckPlatzhalter.Create(prefix + "SprachNiveau", SprachNiveau));
            res.Add(DruckPlatzhalter.Create(prefix + "Material", Material));
            res.Add(DruckPlatzhalter.Create(prefix + "HerkunftsLaender", HerkunftsLaender == null ? "" : string.Join(",", HerkunftsLaender)));
            // The fee is formatted with two decimals, and a missing fee gives an empty string.
            res.Add(DruckPlatzhalter.Create(prefix + "Gebuehr", Gebuehr.HasValue ? Gebuehr.Value.ToString("0.00") : ""));
            AddDynPlatzhalter(fm, res, prefix, pIndex, DynBereiche.None);
            return FinalizePlatzhalter(res);
        }

        public IDruckJob[] GetDruckJobs(IFlueMa fm)
        {
            var l = new List<IDruckJob>();
            fm.GetDB();
            try
            {
                // Print jobs of this course are returned in ZeitMarke order.
                return ((TFlueMa)fm).GetAll<IDruckJob>("Kurs=?", "ZeitMarke", id);
            } finally
            {
                fm.ReleaseDB();
            }
        }
    }
}
