/*
 * Stores the plugin's local data in one SQLite file named Mloca in the user's documents folder,
 * through the sqlite-net library. The constructor opens the connection and creates six tables.
 * Position samples are kept as many rows. Mobile state, button setting, device configuration, file
 * plot settings and latest position are each replaced as a whole on write. The button setting,
 * device configuration and latest position are stored as Json.NET strings. Every getter except
 * GetPositionInfos turns errors into null, while writers let exceptions reach the caller.
 */
using SQLite;
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Plugin.MLoca.Models;
using Environment = System.Environment;

namespace Plugin.MLoca.Data.Local
{
    /// <summary>
    /// The connection field is static, so every LocalDb instance uses whichever connection was
    /// opened last, and Dispose on any instance closes it for all of them.
    /// </summary>
    internal class LocalDb : IDisposable
    {
        public bool IsInTransaction { get { return _con.IsInTransaction; } }
        private static SQLiteConnection _con;
        /// <summary>
        /// Assigned only after all six CreateTable calls succeed, so it stays null when
        /// construction fails.
        /// </summary>
        public object Sync { get; private set; }

#pragma warning disable CS0169
        /// <summary>
        /// If PlatformGetConnection returns null, the first CreateTable throws. That exception is
        /// caught and logged with the "gpsdebug|" prefix, leaving the instance with a null
        /// connection and a null Sync.
        /// </summary>
        public LocalDb()
        {
            _con = PlatformGetConnection();
            try
            {
                _con.CreateTable<PositionAtEx>();
                _con.CreateTable<LatestPosision>();
                _con.CreateTable<SavedBizButtonSetting>();
                _con.CreateTable<SavedMobileState>();
                _con.CreateTable<SavedDeviceConfiguration>();
                _con.CreateTable<FilePlotSetting>();
                Sync = new object();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("gpsdebug|" + ex.Message);
            }
        }
#pragma warning restore CS0169

        #region IDisposable Support
        /// <summary>
        /// Errors while closing are swallowed, and the field is nulled so that later calls do
        /// nothing.
        /// </summary>
        public void Dispose()
        {
            if (_con != null)
            {
                try { _con.Dispose(); } catch { }
                _con = null;
            }
        }
        #endregion

        /// <summary>
        /// Loops without sleeping until the shared connection reports no open transaction, then
        /// begins a new one.
        /// </summary>
        public void BeginTran()
        {
            while (_con.IsInTransaction)
            {
            }

            _con.BeginTransaction();
        }

        /// <summary>
        /// Rolls back only when a transaction is open and ignores any error, so it can be called
        /// from a catch block in any state.
        /// </summary>
        public void RollBack()
        {
            try
            {
                if (IsInTransaction)
                {
                    _con.Rollback();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Has no guard, so a commit without an open transaction, or a failed commit, throws to the
        /// caller.
        /// </summary>
        public void Commit()
        {
            _con.Commit();
        }

        public IEnumerable<PositionAtEx> GetPositionInfos()
        {
            // ToArray runs the query at once and loads every stored sample into memory.
            return _con.Table<PositionAtEx>().ToArray();
        }

        public int AddPositionInfo(PositionAtEx o)
        {
            return _con.Insert(o);
        }

        public int AddPositionInfos(List<PositionAtEx> o)
        {
            // Returns the number of rows inserted.
            return _con.InsertAll(o);
        }

        public int DeletePositionInfos()
        {
            return _con.DeleteAll<PositionAtEx>();
        }

        public int? GetMobileState()
        {
            try
            {
                // The throw sends a missing row or a null MobileState into the catch, so an empty
                // table, a null value and a database error all give null.
                return _con.Table<SavedMobileState>().FirstOrDefault()?.MobileState ?? throw new Exception();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gives null for a missing row, an empty string, JSON that fails to deserialize, or a
        /// database error.
        /// </summary>
        public BizButtonSetting GetBizButtonSetting()
        {
            try
            {
                var bs = _con.Table<SavedBizButtonSetting>().FirstOrDefault();
                if (bs == null || string.IsNullOrEmpty(bs.BizButtonSetting))
                {
                    throw new Exception();
                }
                return JsonConvert.DeserializeObject<BizButtonSetting>(bs.BizButtonSetting);
            }
            catch
            {
                return null;
            }
        }

        public DeviceConfiguration GetDeviceConfiguration()
        {
            try
            {
                var dc = _con.Table<SavedDeviceConfiguration>().FirstOrDefault();
                if (dc == null || string.IsNullOrEmpty(dc.DeviceConfiguration))
                {
                    throw new Exception();
                }
                return JsonConvert.DeserializeObject<DeviceConfiguration>(dc.DeviceConfiguration);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// An empty table gives an empty list, and null comes back only when the query throws.
        /// </summary>
        public List<FilePlotSetting> GetFilePlotSettings()
        {
            try
            {
                var db = _con.Table<FilePlotSetting>().ToList();
                if (db == null) throw new Exception();
                return db;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Deleting and then inserting keeps at most one row. The two steps are not atomic unless
        /// the caller wraps them in BeginTran and Commit.
        /// </summary>
        public int UpdateMobileState(int o)
        {
            _con.DeleteAll<SavedMobileState>();
            return _con.Insert(new SavedMobileState()
            {
                MobileState = o,
            });
        }

        public int UpdateBizButtonSetting(BizButtonSetting o)
        {
            _con.DeleteAll<SavedBizButtonSetting>();
            return _con.Insert(new SavedBizButtonSetting()
            {
                BizButtonSetting = JsonConvert.SerializeObject(o),
            });
        }

        public int UpdateDeviceConfiguration(DeviceConfiguration o)
        {
            _con.DeleteAll<SavedDeviceConfiguration>();
            return _con.Insert(new SavedDeviceConfiguration()
            {
                DeviceConfiguration = JsonConvert.SerializeObject(o),
            });
        }

        /// <summary>
        /// Replaces the whole set and returns the count InsertAll reports.
        /// </summary>
        public int UpdateFilePlotSetting(List<FilePlotSetting> o)
        {
            _con.DeleteAll<FilePlotSetting>();
            return _con.InsertAll(o);
        }

        public LatestPosision GetLatestPosision()
        {
            try
            {
                return _con.Table<LatestPosision>().FirstOrDefault();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Upserts on the fixed key "Id". On an empty table Update affects 0 rows, so Insert runs
        /// and returns 1. Later calls find the row, and Update returns 1. SavedTime takes the local
        /// clock together with its offset.
        /// </summary>
        public int UpdateLatestPosision(PositionAt pos, Address adr)
        {
            LatestPosision lp = new LatestPosision()
            {
                Id = "Id",
                SavedTime = DateTimeOffset.Now,
                SavedPositionAt = JsonConvert.SerializeObject(pos),
                SavedAddress = JsonConvert.SerializeObject(adr),
            };
            var update = _con.Update(lp);
            if (update == 0)
            {
                return _con.Insert(lp);
            }
            else
            {
                return update;
            }
        }

        /// <summary>
        /// Clears all six tables, including the position samples, with no transaction around them.
        /// </summary>
        public void DeleteMasterAll()
        {
            _con.DeleteAll<SavedBizButtonSetting>();
            _con.DeleteAll<SavedMobileState>();
            _con.DeleteAll<SavedDeviceConfiguration>();
            _con.DeleteAll<FilePlotSetting>();
            _con.DeleteAll<PositionAtEx>();
            _con.DeleteAll<LatestPosision>();
        }

        public SQLiteConnection PlatformGetConnection()
        {
            var sqliteFilename = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Mloca");
            try
            {
                // Opening creates the file if it is absent. Any failure yields null, which the
                // constructor then meets as an exception.
                return new SQLiteConnection(sqliteFilename);
            }
            catch (Exception)
            {
            }
            return null;
        }
    }


    /// <summary>
    /// Json.NET reads and writes these fields under short keys. Deserializing throws when "tm",
    /// "lat" or "lng" is missing. The class is also a table with no declared primary key.
    /// </summary>
    public class PositionAtEx
    {
        [JsonRequired, JsonProperty("tm")]
        public string Time { get; set; }
        [JsonRequired, JsonProperty("lat")]
        public double Latitude { get; set; }
        [JsonRequired, JsonProperty("lng")]
        public double Longitude { get; set; }
        [JsonProperty("spd")]
        public double? Speed { get; set; }
        [JsonProperty("alt")]
        public double? Altitude { get; set; }
        [JsonProperty("hd")]
        public double? Heading { get; set; }
        [JsonProperty("acc")]
        public double? Accuracy { get; set; }

        /// <summary>
        /// One CSV line in the order of GetCsvHeader. Time must parse as a date or this throws.
        /// Null optional values become empty fields, and numbers use the invariant culture.
        /// </summary>
        public string GetCsvString
        {
            get
            {
                List<string> csv = new List<string>();
                // RoundtripKind keeps a trailing Z as UTC and converts an explicit offset to local
                // time. The "/" and ":" in the output format are the current culture's separators,
                // not literal characters.
                DateTime dateTime = DateTime.Parse(Time, null, System.Globalization.DateTimeStyles.RoundtripKind);
                csv.Add(dateTime.ToString("yyyy/MM/dd HH:mm:ss"));
                csv.Add(Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
                csv.Add(Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture));
                csv.Add(Speed?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty);
                csv.Add(Altitude?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty);
                csv.Add(Heading?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty);
                csv.Add(Accuracy?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty);

                return string.Join(",", csv);
            }
        }

        public static string GetCsvHeader
        {
            get
            {
                List<string> csv = new List<string>();
                csv.Add("Time");
                csv.Add("Latitude");
                csv.Add("Longitude");
                csv.Add("Speed");
                csv.Add("Altitude");
                csv.Add("Heading");
                csv.Add("Accuracy");

                return string.Join(",", csv);
            }
        }
    }

    /// <summary>
    /// The fixed primary key "Id" pins the table to a single logical row.
    /// </summary>
    internal class SavedBizButtonSetting
    {
        [PrimaryKey]
        public string Id { get; set; } = "Id";
        public string BizButtonSetting { get; set; }
    }
    /// <summary>
    /// Has no primary key. The single row is kept only by UpdateDeviceConfiguration deleting all
    /// rows before it inserts.
    /// </summary>
    internal class SavedDeviceConfiguration
    {
        public string DeviceConfiguration { get; set; }
    }
    internal class SavedMobileState
    {
        [PrimaryKey]
        public string Id { get; set; } = "Id";
        public int? MobileState { get; set; }
    }
    /// <summary>
    /// SavedPositionAt and SavedAddress hold JSON text that UpdateLatestPosision produces from
    /// PositionAt and Address.
    /// </summary>
    public class LatestPosision
    {
        [PrimaryKey]
        public string Id { get; set; } = "Id";
        [JsonRequired, JsonProperty("st")] // 保存時刻
        public DateTimeOffset SavedTime { get; set; }
        [JsonRequired, JsonProperty("sp")] // 保存内容(PositionAt)
        public string SavedPositionAt { get; set; }
        [JsonRequired, JsonProperty("sa")] // 保存内容(Address)
        public string SavedAddress { get; set; }
    }
}
