/*
 * Wraps one SQLite connection that stores talks and talk rooms as JSON rows keyed by id, one
 * app-setting row, and three single-row tables holding JSON snapshots of user-agent and group
 * data. The constructor opens the file and creates missing tables, and Dispose closes it.
 * BeginTran, Commit and RollBack bracket multi-step work. This class never locks Sync itself;
 * callers use it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Plugin.Galrinor.Models;
using SQLite;

namespace Plugin.Galrinor.Cache
{
	internal class LocalDb : IDisposable
	{
		SQLiteConnection _con;
		const string DATA_FOLDER = "Data";
		const string DATABASE_NAME = "Galrinor.sqlite";
		public object Sync { get; private set; }
		public bool IsInTransaction { get { return _con.IsInTransaction; } }
		public LocalDb()
		{
			_con = PlatformGetConnection();
			_con.CreateTable<TalkInfo>();
			_con.CreateTable<TalkRoomInfo>();
			_con.CreateTable<AppSettingInfo>();
			_con.CreateTable<SavedUserAgentBasicInfo>();
			_con.CreateTable<SavedUserAgentInfo>();
			_con.CreateTable<SavedGroupList>();
			Sync = new object();
		}

		public void Dispose()
		{
			// Errors while closing are ignored and _con is set to null, so a second Dispose does
			// nothing, but any other member then throws NullReferenceException.
			if (_con != null)
			{
				try
				{
					_con.Dispose();
				}
				catch { }
				_con = null;
			}
		}

		#region transaction
		public void BeginTran()
		{
			// Spins without sleeping until the current transaction ends, so it relies on another
			// thread committing or rolling back.
			while (_con.IsInTransaction)
			{
				//これを入れないとBeginTransaction内でエラーする
				//SQLite.SQLiteException: cannot start a transaction within a transaction
			}
			_con.BeginTransaction();
		}

		public void RollBack()
		{
			// Does nothing outside a transaction.
			if (IsInTransaction)
				_con.Rollback();
		}

		public void Commit()
		{
			_con.Commit();
		}
		#endregion

		#region TalkInfo
		public IEnumerable<TalkInfo> GetTalkInfos()
		{
			// ToArray reads every row at once, so the result does not depend on the open
			// connection.
			return _con.Table<TalkInfo>().ToArray();
		}

		public int AddTalkInfo(TalkInfo o)
		{
			return _con.Insert(o);
		}

		public int UpdateTalkInfo(TalkInfo o)
		{
			return _con.Update(o);
		}

		public int DeleteTalkInfo(string id)
		{
			// Deletes by primary key and returns the number of rows removed, which is 0 for an
			// unknown id.
			return _con.Delete<TalkInfo>(id);
		}

		public int DeleteAll()
		{
			return _con.DeleteAll<TalkInfo>();
		}
		#endregion

		#region TalkRoomInfo
		public IEnumerable<TalkRoomInfo> GetTalkRoomInfos()
		{
			return _con.Table<TalkRoomInfo>().ToArray();
		}
		public int AddTalkRoomInfo(TalkRoomInfo o)
		{
			return _con.Insert(o);
		}

		public int UpdateTalkRoomInfo(TalkRoomInfo o)
		{
			return _con.Update(o);
		}

		public int DeleteTalkRoomInfo(string id)
		{
			return _con.Delete<TalkRoomInfo>(id);
		}

		public int DeleteTalkRoomAll()
		{
			return _con.DeleteAll<TalkRoomInfo>();
		}
		#endregion		
		#region AppSettingInfo
		public AppSettingInfo GetAppSettingInfo()
		{
			return _con.Table<AppSettingInfo>().FirstOrDefault();
		}
		public int UpdateOrInsertAppSettingInfo(AppSettingInfo o)
		{
			// IsNew chooses insert or update. It is cleared before the insert, so if the insert
			// fails the flag stays false and the next call updates instead.
			if (o.IsNew)
			{
				o.IsNew = false;
				return _con.Insert(o);
			}
			else
				return _con.Update(o);
		}

		public int DeleteAppSettingInfo()
		{
			return _con.DeleteAll<AppSettingInfo>();
		}
		#endregion

		#region UserAgentBasicInfo
		public List<UserAgentBasicInfo> GetUserAgentBasicInfos()
		{
			try
			{
				// A missing row, empty JSON or a deserialization error all end in the catch and
				// return null.
				var o = _con.Table<SavedUserAgentBasicInfo>().FirstOrDefault();
				if (o == null || string.IsNullOrEmpty(o.UserAgentBasicInfo))
					throw new Exception();

				return JsonConvert.DeserializeObject<List<UserAgentBasicInfo>>(o.UserAgentBasicInfo);
			}
			catch
			{
				return null;
			}
		}
		public GroupList GetGroupList()
		{
			try
			{
				var o = _con.Table<SavedGroupList>().FirstOrDefault();
				if (o == null || string.IsNullOrEmpty(o.GroupList))
					throw new Exception();

				return JsonConvert.DeserializeObject<GroupList>(o.GroupList);
			}
			catch
			{
				return null;
			}
		}
		public UserAgentInfo GetUserAgentInfo()
		{
			try
			{
				var o = _con.Table<SavedUserAgentInfo>().FirstOrDefault();
				if (o == null || string.IsNullOrEmpty(o.UserAgentInfo))
					throw new Exception();

				return JsonConvert.DeserializeObject<UserAgentInfo>(o.UserAgentInfo);
			}
			catch
			{
				return null;
			}
		}
		public int UpdateUserAgentBasicInfos(List<UserAgentBasicInfo> o)
		{
			// Deleting first keeps at most one row, because every row uses the fixed Id "Id". The
			// delete and insert are not in a transaction here, so a failed insert leaves the table
			// empty.
			_con.DeleteAll<SavedUserAgentBasicInfo>();

			return _con.Insert(new SavedUserAgentBasicInfo
			{
				UserAgentBasicInfo = JsonConvert.SerializeObject(o)
			});
		}
		public int UpdateGroupList(GroupList o)
		{
			_con.DeleteAll<SavedGroupList>();

			return _con.Insert(new SavedGroupList
			{
				GroupList = JsonConvert.SerializeObject(o)
			});
		}
		public int UpdateUserAgentInfo(UserAgentInfo o)
		{
			_con.DeleteAll<SavedUserAgentInfo>();

			return _con.Insert(new SavedUserAgentInfo
			{
				UserAgentInfo = JsonConvert.SerializeObject(o)
			});
		}
		/// <summary>
		/// Clears only the three snapshot tables; talks, talk rooms and settings remain.
		/// </summary>
		public void DeleteMasterAll()
		{
			_con.DeleteAll<SavedUserAgentBasicInfo>();
			_con.DeleteAll<SavedGroupList>();
			_con.DeleteAll<SavedUserAgentInfo>();
		}
		#endregion
		/// <summary>
		/// The file is ApplicationData/Data/Galrinor.sqlite, and the folder is created on first use.
		/// FullMutex serializes use of the connection across threads. The final true stores
		/// DateTime values as ticks.
		/// </summary>
		SQLiteConnection PlatformGetConnection()
		{
			var dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), DATA_FOLDER);
			if (!Directory.Exists(dataFolder))
			{
				Directory.CreateDirectory(dataFolder);
			}
			return new SQLiteConnection(
				Path.Combine(dataFolder, DATABASE_NAME),
				SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex,
				true);
		}
	}
}
