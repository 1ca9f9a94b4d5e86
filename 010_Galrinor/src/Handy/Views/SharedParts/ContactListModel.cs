/*
 * Backs a contact selection list. It builds rows from user agents, groups, preset channel numbers
 * or talk-mode labels according to Mode, PersonalType and GroupType. The full set is kept in
 * AllListItems, and a keyword-filtered copy is exposed through ListItems and BindingListItems.
 * Changing a source setting or the search keyword rebuilds or refilters the list and selects the
 * first visible row, which SelectedListItem highlights. Hardware keys and digits from the owning
 * view arrive through HandleKeyEvent and HandleNumKeyEvent, which edit the keyword or step the
 * selection with Move, MoveNext and MovePrev. List updates and selection changes are made while
 * holding the single _listSync lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Galrinor.Controls;
using Galrinor.Shared;
using Galrinor.Shared.Resx;
using Plugin.Galrinor;
using Plugin.Galrinor.Models;
using Galrinor.Shared.ViewHelpers;
using Galrinor.Shared.Data.Local;
using Plugin.XamarinUtil.Logging;

namespace Galrinor.Handy.Views.SharedParts
{
	/// <summary>
	/// ContactListView の ViewModel クラスです。
	/// </summary>
	public class ContactListModel : ViewModelBase, IDisposable
	{

		#region フィールド

		/// <summary>
		/// ユーザエージェントを取得するデリゲートです。
		/// </summary>
		private Func<Plugin.Galrinor.IUserAgent> _userAgent;
		/// <summary>
		/// 読み込み中かどうかを示す値です。
		/// </summary>
		private bool _isLoading = false;
		/// <summary>
		/// リストを更新する際の外部アクセスを禁止にするための lock オブジェクトです。
		/// </summary>
		private object _listSync = new object();

		#endregion

		public ContactListModel(Func<Plugin.Galrinor.IUserAgent> ua)
		{
			// The delegate is stored before the first RefreshListItems call because that call
			// invokes it at once; it is invoked again on every reload.
			this._userAgent = ua;

			// リストを更新。
			this.RefreshListItems(false);

			// コマンドを登録する。
			this.RefreshCommand = new Command(nothing => 
			{
				// 更新する
				this.RefreshListItems(true);

				// Leaves IsLoading false after the synchronous reload; the can-execute predicate
				// below refuses the command whenever IsLoading is true.
				this.IsLoading = false;
			},
			nothing => !this.IsLoading);

			// The tapped item is selected before ItemTapped is raised, so handlers read the new
			// SelectedListItem; taps are refused while IsBusy or IsLoading is true.
			this.TapCommand = new Command<ListItem>(tappedItem =>
			{
				// タップされたリストを直接選択項目にする。
				this.SelectedListItem = tappedItem;

				// リストアイテムがタップされた通知を発行する。
				this.ItemTapped?.Invoke(this, new EventArgs());
			},
			key =>
			{
				if (this.IsBusy)
				{
					return false;
				}
				else
				{
					return !this.IsLoading;
				}
			});
		}


		/// <summary>
		/// リストアイテムがタップされた時に発生するイベントです。
		/// </summary>
		public event EventHandler<EventArgs> ItemTapped;


		#region リソースの解放

		public void Dispose()
		{
		}
		#endregion


		#region リフレッシュ イベントトリガへの紐付き

		/// <summary>
		/// リフレッシュ コマンド。
		/// </summary>
		public ICommand RefreshCommand { get; private set; }
		#endregion

		/// <summary>
		/// タップ コマンド。
		/// </summary>
		public ICommand TapCommand { get; protected set; }

		/// <summary>
		/// Raises a change only when the value differs; both commands consult this flag in their
		/// can-execute checks.
		/// </summary>
		public bool IsLoading
		{
			get { return this._isLoading; }
			set
			{
				if (this._isLoading != value)
				{
					this._isLoading = value;
					this.OnPropertyChanged();
				}
			}
		}

		#region サプリ追加

		/// <summary>
		/// Gets or sets a value indicating whether the search keyword is valid.
		/// </summary>
		public bool IsSearchValid
		{
			get { return this._isSearchValid; }
			// Gates keyword editing. While false, digit input, the sharp key, cursor movement,
			// Back trimming and ChangeInputMode do nothing, and IsKeyboardVisible reports false.
			internal set
			{
				if (this._isSearchValid != value)
				{
					this._isSearchValid = value;
					this.OnPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Gets or sets a value indicating whether the search input passes input through.
		/// </summary>
		public bool IsSearchInputTransparent
		{
			get { return this._isSearchInputTransparent; }
			// ChangeInputMode sets this back to false right before focusing the entry, so the
			// search box takes direct input.
			internal set
			{
				if (this._isSearchInputTransparent != value)
				{
					this._isSearchInputTransparent = value;
					this.OnPropertyChanged();
				}
			}
		}

		/// <summary>
		/// The search keyword.
		/// </summary>
		public string SearchKeyword
		{
			get { return this._searchKeyword; }
			set
			{
				// The filter and the selection reset run under _listSync, so a list rebuild cannot
				// replace AllListItems between them; the property change is raised after the lock
				// is released.
				if (this._searchKeyword != value)
				{
					this._searchKeyword = value;

					// 改めて表示リストを設定
					lock (this._listSync)
					{
						// Always filters the stored full list, never the current filtered one, so
						// removing a character widens the result again; going from "12" to "1"
						// re-matches every row that starts with 1.
						this.ListItems = this.ExtractListItem(this._allListItems);

						// 選択項目を先頭にリセットする。
						this.RefreshListSelect();
					}
					this.OnPropertyChanged();
				}
			}
		}
		#endregion

		#region リスト、および、リストアイテムに関するプロパティ定義

		/// <summary>
		/// 初期化時点のアイテムリストの値を参照/設定するプロパティです。
		/// </summary>
		/// <remarks>表示されているリストはこのクラスのリストをフィルタしたものであるため、
		/// 初期化時点のリスト項目を記録。</remarks>
		internal List<ListItem> AllListItems
		{
			get { return this._allListItems; }
			// Every assignment rebuilds the filtered list, remeasures the view and selects the
			// first visible row, in that order. A null value yields a null ListItems, because
			// ExtractListItem returns its null input.
			private set
			{
				this._allListItems = value;

				// 表示リストを設定。
				this.ListItems = this.ExtractListItem(this._allListItems);

				// スクロールリストの高さ再測定
				this.RecalcListHeight();

				// 選択項目を先頭にリセットする。
				this.RefreshListSelect();
			}
		}
		// 初期化時点のアイテムリスト。
		private List<ListItem> _allListItems = new List<ListItem>();

		/// <summary>
		/// 表示されているアイテムリストの値を参照/設定するプロパティです。
		/// </summary>
		/// <remarks>表示されているリストはこのクラスのリストをフィルタしたものであるため、
		/// このリストが空であることは何も表示されていないことと同じです。</remarks>
		public List<ListItem> ListItems
		{
			get { return this._listItems; }
			private set
			{
				// BindingListItems receives the same list instance typed as IEnumerable, and both
				// properties raise change notifications, so bindings on either one refresh.
				this._listItems = value;

				if (value != null)
				{
					this.BindingListItems = value.AsEnumerable();
				}
				else
				{
					this.BindingListItems = null;
				}

				this.OnPropertyChanged(nameof(this.ListItems));
				this.OnPropertyChanged(nameof(this.BindingListItems));
			}
		}
		// アイテムリストの値。
		private List<ListItem> _listItems = new List<ListItem>();

		/// <summary>
		/// キーワードで検索して結果を取得する。
		/// </summary>
		/// <param name="srclist"></param>
		/// <returns></returns>
		public List<ListItem> ExtractListItem(List<ListItem> srclist)
		{
			// キーワードが無い場合は、元のリストをそのまま返す。
			if (string.IsNullOrEmpty(this.SearchKeyword) || srclist == null)
			{
				// With no keyword the very same instance is returned, so ListItems and
				// AllListItems then share one list.
				return srclist;
			}
			// 数値かどうか判定。
			else
			{
				var compareInfo = System.Globalization.CultureInfo.CurrentCulture.CompareInfo;
				// An all-digit keyword is treated as a code prefix; anything else is a
				// culture-aware substring search of DisplayName that ignores case, kana type and
				// width. For example, "12" matches "12 Name" and "[123]Group", while "12#" is not
				// all digits and becomes a substring search.
				var rt = (IsKeywordNumber(this.SearchKeyword))
					// 数値と判断したら、ユーザCdでの部分一致検索を行う。
					? srclist.Where(p => ContactListModel.FindNameUserCd(p.DisplayName, this.SearchKeyword))
					// 途中も判定する。
					: srclist.Where(p => System.Globalization.CultureInfo.CurrentCulture.CompareInfo.IndexOf(p.DisplayName, this.SearchKeyword,
					System.Globalization.CompareOptions.IgnoreCase | System.Globalization.CompareOptions.IgnoreKanaType | System.Globalization.CompareOptions.IgnoreWidth) >= 0);
				// ToList materialises a new list, so the filtered result is a separate list from
				// its source.
				return rt?.ToList();
			}
		}

		/// <summary>
		/// 項目選択を再設定する。
		/// </summary>
		/// <remarks>
		/// キーワード検索結果より、カレント選択が結果になかった場合である。
		/// <list type="number">
		/// <item>カレント項目がnullの場合</item>
		/// <item>カレント項目が検索結果リストにない場合</item>
		/// </list>
		/// </remarks>
		private void RefreshListSelect()
		{
			// 先頭の項目を選択する。
			string temppostion = string.Empty;
			// An empty position makes Move fall through to MoveFirst, so the first filtered row
			// becomes selected; an empty or null list leaves the selection unchanged.
			this.Move(temppostion, true);
		}

		/// <summary>
		/// 引数のキーワードが数値かどうかを判定する。
		/// </summary>
		/// <param name="key">キーワード</param>
		/// <returns>数値の場合は true, すなわち、全ての文字が数字の場合。
		/// 一つでも数字ではない文字があった場合は、false。</returns>
		private static bool IsKeywordNumber(string key)
		{
			// An empty keyword is never numeric. char.IsDigit accepts any Unicode decimal digit,
			// including full-width digits.
			if (string.IsNullOrEmpty(key))
			{
				return false;
			}

			foreach (var c in key)
			{
				// 数値でない文字があったら、発見した時点でfalse。
				if (!char.IsDigit(c))
				{
					return false;
				}
			}
			return true;

		}

		/// <summary>
		/// 先頭に一致、もしくは、[{番号}]で一致するかを判定する。
		/// </summary>
		/// <param name="name">対象とする名称</param>
		/// <param name="key">キーワード</param>
		/// <returns>判定結果。一致する場合は true, 不一致の場合 false。</returns>
		public static bool FindNameUserCd(string name, string key)
		{
			// The bracketed form matches group rows, whose DisplayName RefreshListItems builds as
			// "[" + Cd + "]" + Name; user-agent rows match on their plain prefix.
			return (name.StartsWith(key) || name.StartsWith("[" + key));
		}

		/// <summary>
		/// 表示しているアイテムリストの値を参照/設定するプロパティです。
		/// </summary>
		/// <remarks>表示されているリストはこのクラスのリストをフィルタしたものであるため、
		/// このリストが空であることは何も表示されていないことと同じです。</remarks>
		public IEnumerable<ListItem> BindingListItems { get; private set; } = null;

		/// <summary>
		/// 選択状態にあるアイテムリストの値を参照/設定するプロパティです。
		/// </summary>
		public ListItem SelectedListItem
		{
			get { return this._selectedListItem; }
			set
			{
				// Returning early on the same value avoids restyling the row and raising a
				// redundant notification.
				if (this._selectedListItem == value)
				{
					return;
				}
				// 選択項目を強調表示し、前の選択項目の強調表示を解除する。
				if (value != null)
				{
					// The new row takes the highlight colour from the style resource and the
					// previous row is reset to transparent. As long as selection goes through this
					// setter, at most one row is highlighted.
					value.BackgroundColor = (Color)StyleUtil.GetValue("Galrinor_BackgroundColor_HeighLight");
				}
				if ( this._selectedListItem != null)
				{
					this._selectedListItem.BackgroundColor = Colors.Transparent;
				}

				this._selectedListItem = value;
				this.OnPropertyChanged();
			}
		}
		private ListItem _selectedListItem;

		/// <summary>
		/// アイテムの表示の前景色を取得します。
		/// </summary>
		public Color ListItemTextColor
		{
			get
			{
				// Looked up from the style key on every read; nothing is cached.
				return (Color)StyleUtil.GetValue(this.ListItemTextColorStyle);
			}
		}
		internal string ListItemTextColorStyle
		{
			get { return this._listItemTextColorStyle; }
			set
			{
				if (this._listItemTextColorStyle != value)
				{
					// Null is normalised to the default style key, so ListItemTextColor always has
					// a key to look up.
					if (value is null)
					{
						this._listItemTextColorStyle = "Font_Color_White";
					}
					else
					{
						this._listItemTextColorStyle = value;
					}
					this.OnPropertyChanged();
				}
			}
		}
		private string _listItemTextColorStyle = "Font_Color_White";


		/// <summary>
		/// リストの動作モードを取得します。
		/// </summary>
		/// <seealso cref="DialModes"/>
		public DialModes Mode
		{
			get { return this._mode; }
			set
			{
				if (this._mode != value)
				{
					// Mode, PersonalType and GroupType each reload from the cache (refresh false)
					// as soon as they change, so setting two of them in a row builds the list
					// twice.
					this._mode = value;
					this.OnPropertyChanged();

					// リストのソース内容を更新する。
					this.RefreshListItems(false);
				}
			}
		}
		/// <summary>
		/// These defaults decide what the constructor's first load shows: personal calls listing
		/// user agents.
		/// </summary>
		private DialModes _mode = DialModes.PersonalCall;

		/// <summary>
		/// 個人通話の場合、番号種別を取得する。
		/// </summary>
		public PersonalTypes? PersonalType
		{
			get { return this._personalType; }
			set
			{
				if (this._personalType != value)
				{
					this._personalType = value;
					this.OnPropertyChanged();

					// リストのソース内容を更新する。
					this.RefreshListItems(false);
				}
			}
		}
		private PersonalTypes? _personalType = PersonalTypes.UserAgent;

		/// <summary>
		/// グループ通話の場合、番号種別を取得する。
		/// </summary>
		public GroupTypes? GroupType
		{
			get { return this._groupType; }
			set
			{
				if (this._groupType != value)
				{
					this._groupType = value;
					this.OnPropertyChanged();

					// リストのソース内容を更新する。
					this.RefreshListItems(false);
				}
			}
		}
		private GroupTypes? _groupType = GroupTypes.User;

		#endregion

		#region リストの項目を切り替える処理
		/// <summary>
		/// リストの項目を指定マスターコードに移動する
		/// </summary>
		/// <param name="peerNo">移動先項目のマスターコード</param>
		internal void Move(string peerNo, bool missmatchedposover = true)
		{
			// 表示内容がない場合は何もできない。
			if (this.ListItems is null || this.ListItems.Count == 0) return;

			long tempno = 0l;
			// An empty position selects the first row.
			if (string.IsNullOrEmpty(peerNo))
			{
				// 先頭の項目を選択する。
				this.MoveFirst();
			}
			else
			{
				lock (this._listSync)
				{
					// Only modes whose rows carry numeric codes use the nearest-code search. Other
					// modes match the row whose Item text equals peerNo.
					if ((this.Mode == DialModes.PersonalCall && this.PersonalType == PersonalTypes.UserAgent)
					|| this.Mode == DialModes.AttendantCall
					|| (this.Mode == DialModes.GroupCall && this.GroupType == GroupTypes.User))
					{
						// Only the part before the first "#" is compared, so "200#5" searches for
						// 200.
						if (peerNo.Contains("#"))
						{
							// #を含む場合は、#より前の部分で検索する。
							peerNo = peerNo.Split('#')[0];
						}


						ListItem temp = null;
						// missmatchedposover picks the direction. True starts from the first row
						// and settles on the last row at or below the code. False starts from the
						// last row and takes the first row at or above it.
						if (missmatchedposover)
						{
							temp = this.ListItems.FirstOrDefault();
						}
						else
						{
							temp = this.ListItems.LastOrDefault();
						}

						// KeyからUserCd型に変換可能か判断する。
						if (long.TryParse(peerNo, out tempno))
						{
							// Walks rows in list order. With codes 100, 200 and 300 and peerNo
							// "250", true stops after 200 because 300 exceeds it, while false
							// returns 300. An unparsable peerNo keeps the starting fallback.
							foreach (var oitem in this.ListItems)
							{
								if ((this.Mode == DialModes.PersonalCall && this.PersonalType == PersonalTypes.UserAgent)
									|| this.Mode == DialModes.AttendantCall
									)
								{
									// Rows whose Item is not a UserAgent are skipped without
									// ending the walk.
									UserAgent obj = oitem.Item as UserAgent;
									if (obj != null)
									{
										// 検索すべき値を超えた
										if (missmatchedposover)
										{
											if ((long)obj.Cd <= tempno)
											{
												temp = oitem;
											}
											else
											{
												break;
											}
										}
										else
										{
											if ((long)obj.Cd >= tempno)
											{
												temp = oitem;
												break;
											}
										}
									}
								}
								else if (this.Mode == DialModes.GroupCall)
								{
									Group obj = oitem.Item as Group;
									if (obj != null)
									{
										// 検索すべき値を超えた
										if (missmatchedposover)
										{
											// Group codes are converted with Convert.ToInt32
											// before being compared with the parsed long.
											if (System.Convert.ToInt32(obj.Cd) <= tempno)
											{
												temp = oitem;
											}
											else
											{
												break;
											}
										}
										else
										{
											if (System.Convert.ToInt32(obj.Cd) >= tempno)
											{
												temp = oitem;
												break;
											}
										}
									}
								}
							}
						}

						// The selection is assigned even when no row matched, using the fallback
						// chosen above.
						this.SelectedListItem = temp;
					}
					else
					{
						// Compares Item.ToString() with peerNo, so a channel number or a talk-mode
						// label matches by its text.
						var items = this.ListItems.Find(p => p.Item.ToString() == peerNo.ToString());

						if (items != null)
						{
							this.SelectedListItem = items;
						}
						else
						{
							if (missmatchedposover)
							{
								//　指定番号より大きい先頭を初期選択にするために、この処理。
								this.SelectedListItem = this.ListItems.FirstOrDefault();
							}
							else {
								// 以下の方は、指定番号より小さい最終を初期選択にするために、この処理。
								this.SelectedListItem = this.ListItems.LastOrDefault();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// リストの項目を先頭に移動する。
		/// </summary>
		internal void MoveFirst()
		{
			// 表示内容がない場合は何もできない。
			if (this.ListItems is null || this.ListItems.Count == 0) return;
			EventLogger.LogTrace("iMESH", $"ContactListModel.MoveFirst ListItems={(this.ListItems is null ? "(null)" : this.ListItems.Count.ToString())} curSel={this.SelectedListItem?.DisplayName}");

			lock (this._listSync)
			{
				// Re-entering this lock from Move or the SearchKeyword setter on the same thread
				// works because a C# lock is reentrant.
				this.SelectedListItem = this.ListItems.FirstOrDefault();
			}
		}

		/// <summary>
		/// リストの項目を末尾に移動する。
		/// </summary>
		internal void MoveLast()
		{
			// 表示内容がない場合は何もできない。
			if (this.ListItems is null || this.ListItems.Count == 0) return;
			EventLogger.LogTrace("iMESH", $"ContactListModel.MoveLast ListItems={(this.ListItems is null ? "(null)" : this.ListItems.Count.ToString())} curSel={this.SelectedListItem?.DisplayName}");

			lock (this._listSync)
			{
				// Same pattern as MoveFirst, but selects the last visible row.
				this.SelectedListItem = this.ListItems.LastOrDefault();
			}
		}

		/// <summary>
		/// リストの項目を次の項目に切り替える。
		/// </summary>
		internal void MoveNext(string peerNo)
		{
			// 表示内容がない場合は何もできない。
			if (this.ListItems is null || this.ListItems.Count == 0) return;

			long tempno = 0l;
			// HandleKeyEvent passes the search keyword here, so with no keyword the Down key
			// always goes to the first row instead of stepping forward.
			if (string.IsNullOrEmpty(peerNo))
			{
				// 先頭の項目を選択する。
				this.MoveFirst();
			}
			else
			{
				lock (this._listSync)
				{
					// The last row is the fallback when no row has a larger code or the keyword is
					// not a number.
					ListItem temp = this.ListItems.LastOrDefault();

					// KeyからUserCd型に変換可能か判断する。
					if (((this.Mode == DialModes.PersonalCall && this.PersonalType == PersonalTypes.UserAgent)
						|| this.Mode == DialModes.AttendantCall
						|| (this.Mode == DialModes.GroupCall && this.GroupType == GroupTypes.User))
						)
					{
						if (long.TryParse(peerNo, out tempno))
						{
							// Takes the first row whose code is strictly greater. With codes 100,
							// 200 and 300, keyword "200" gives 300, and "300" gives the fallback
							// last row.
							foreach (var oitem in this.ListItems)
							{
								if ( (this.Mode == DialModes.PersonalCall && this.PersonalType == PersonalTypes.UserAgent)
									|| this.Mode == DialModes.AttendantCall
									)
								{
									UserAgent obj = oitem.Item as UserAgent;
									if (obj != null)
									{
										// 比較の結果、大きいときのみ。
										if ((long)obj.Cd > tempno)
										{
											temp = oitem;
											break;
										}
									}
								}
								else if (this.Mode == DialModes.GroupCall)
								{
									Group obj = oitem.Item as Group;
									if (obj != null)
									{
										// 比較の結果、大きいときのみ。
										if (System.Convert.ToInt32(obj.Cd) > tempno)
										{
											temp = oitem;
											break;
										}
									}
								}
							}
						}
						this.SelectedListItem = temp;
					}
					else
					{
						// Steps from the current selection's position, found by reference. If the
						// selection is not in the list, FindIndex gives -1, which becomes index 0,
						// the first row.
						var itemIndex = this.ListItems.FindIndex(o => object.ReferenceEquals(o, this.SelectedListItem));
						itemIndex++;

						// At the end of the list the last row stays selected; there is no
						// wrap-around.
						if (this.ListItems.Count > itemIndex)
						{
							this.SelectedListItem = this.ListItems[itemIndex];
						}
						else
						{
							// 最後の項目を選択する。
							this.SelectedListItem = this.ListItems.LastOrDefault();
						}
					}
				}
			}
		}

		/// <summary>
		/// リストの項目を前の項目に切り替える。
		/// </summary>
		internal void MovePrev(string peerNo)
		{
			// 表示内容がない場合は何もできない。
			if (this.ListItems is null || this.ListItems.Count == 0) return;

			long tempno = 0l;
			// As in MoveNext, an empty keyword sends Up to the first row.
			if (string.IsNullOrEmpty(peerNo))
			{
				// 先頭の項目を選択する。
				this.MoveFirst();
			}
			else
			{
				lock (this._listSync)
				{
					// The first row is the fallback when no row has a smaller code or the keyword
					// is not a number.
					ListItem temp = this.ListItems.FirstOrDefault();

					// KeyからUserCd型に変換可能か判断する。
					if ((this.Mode == DialModes.PersonalCall && this.PersonalType == PersonalTypes.UserAgent)
						|| this.Mode == DialModes.AttendantCall
						|| (this.Mode == DialModes.GroupCall && this.GroupType == GroupTypes.User)
						)
					{
						if (long.TryParse(peerNo, out tempno))
						{
							// Keeps the last row whose code is strictly smaller and stops at the
							// first row that is not; with codes 100, 200 and 300, keyword "250"
							// gives 200.
							foreach (var oitem in this.ListItems)
							{
								if ((this.Mode == DialModes.PersonalCall && this.PersonalType == PersonalTypes.UserAgent)
									|| this.Mode == DialModes.AttendantCall
									)
								{
									UserAgent obj = oitem.Item as UserAgent;
									if (obj != null)
									{
										// 比較の結果、小さいときのみ。
										if ((long)obj.Cd < tempno)
										{
											temp = oitem;
										}
										else
										{
											break;
										}
									}
								}
								else if (this.Mode == DialModes.GroupCall)
								{
									Group obj = oitem.Item as Group;
									if (obj != null)
									{
										// 比較の結果、小さいときのみ。
										if (System.Convert.ToInt32(obj.Cd) < tempno)
										{
											temp = oitem;
										}
										else
										{
											break;
										}
									}
								}
							}
						}
						this.SelectedListItem = temp;
					}
					else
					{
						// A selection outside the list gives -1, which becomes -2 and falls back
						// to the first row; at index 0 the selection stays on the first row.
						var itemIndex = this.ListItems.FindIndex(o => object.ReferenceEquals(o, this.SelectedListItem));
						itemIndex--;

						if (itemIndex >= 0)
						{
							this.SelectedListItem = this.ListItems[itemIndex];
						}
						else
						{
							// 先頭の項目を選択する。
							this.SelectedListItem = this.ListItems.FirstOrDefault();
						}
					}
				}
			}
		}

		/// <summary>
		/// リストの値を更新する処理
		/// </summary>
		/// <param name="refresh">リストのキャッシュを無視して更新するかどうか。
		/// true ならば、キャッシュを無視してリストの値を更新する。</param>
		private void RefreshListItems(bool refresh = false)
		{
			// temp stays null only on paths that build nothing, such as the PresetArea personal
			// type or no channel entry for the main group. A null temp clears both lists and the
			// selection below.
			List<ListItem> temp = null;

			// UAがnullの場合は空リストを入力する。
			var ua = _userAgent();
			// A missing user agent yields an empty list rather than null, so ListItems stays an
			// empty collection.
			if (ua is null)
			{
				temp = new List<ListItem>();
			}
			else if ((this.Mode == DialModes.PersonalCall) || (this.Mode == DialModes.AttendantCall))
			{
				// リストを取得する。
				var agents = ContactListUtility.GetUserAgents(refresh)?.ToList();
				if (agents is null)
				{
					temp = new List<ListItem>();
				}
				else
				{
					// 端末以外の番号種別の場合は、スキップする。
					if (this.PersonalType != PersonalTypes.PresetArea)
					{
						// 項目を成型する。
						temp = agents.Select(o => new ListItem()
						{
							Item = o,
							DisplayName = o.DisplayName
						}).ToList();
					}
				}
			}
			else if (this.Mode == DialModes.GroupCall)
			{
				// Group rows display as "[Cd]Name", which the bracket branch of FindNameUserCd
				// matches.
				if (this.GroupType == GroupTypes.User)
				{
					// リストを取得する。
					var groups = ContactListUtility.GetGroups(refresh);
					if (groups is null)
					{
						temp = new List<ListItem>();
					}
					else
					{
						// 項目を成型する。
						temp = groups.Select(o => new ListItem()
						{
							Item = o,
							DisplayName = "[" + o.Cd + "]" + o.Name
						}).ToList();
					}
				}
				else if (this.GroupType == GroupTypes.PresetAreaChannel)
				{
					// リストを取得する。
					var channels = ua.GetMyChannels(refresh);
					// Only the channel entry whose group code equals Settings.MainGroupCd is used;
					// each of its numbers becomes a row whose Item is the number itself.
					if (channels != null)
					{
						// 項目を成型する。
						var meCnannels = channels.FirstOrDefault(p => (p.Group.Cd == Settings.MainGroupCd.ToString()));

						if (meCnannels != null)
						{
							// チャネル番号表示
							temp = meCnannels.Nos.Select(o => new ListItem()
							{
								Item = (object)o,
								DisplayName = $"{o}",
							}).ToList();
						}
					}
				}

			}
			else if (this.Mode == DialModes.TalkModeDispatcher)
			{
				temp = new List<ListItem>();

				// Each talk-mode row is added only when its function restriction flag is on, so
				// the list can end up empty.
				if (Settings.AdminSettings.FunctionRestrictions.TalkModeDispatcher)
				{
					temp.Add(new ListItem()
					{
						DisplayName = AppResources.Label_TalkMode_Operator,
						Item = AppResources.Label_TalkMode_Operator,
					});
				}
				if (Settings.AdminSettings.FunctionRestrictions.TalkModeDispatcherAll)
				{
					temp.Add(new ListItem()
					{
						DisplayName = AppResources.Label_TalkMode_OperatorAll,
						Item = AppResources.Label_TalkMode_OperatorAll,
					});
				}
			}
			else if (this.Mode == DialModes.TalkModeAround)
			{
				temp = new List<ListItem>();

				if (Settings.AdminSettings.FunctionRestrictions.TalkModeAround)
				{
					temp.Add(new ListItem()
					{
						DisplayName = AppResources.Label_TalkMode_Around,
						Item = AppResources.Label_TalkMode_Around,
					});
				}
			}

			// This is a separate if rather than else-if; none of the earlier branches match this
			// mode, so the effect is the same.
			if (this.Mode == DialModes.TalkModeAll)
			{
				// 上に同じ。
				temp = new List<ListItem>();

				if (Settings.AdminSettings.FunctionRestrictions.TalkModeAll)
				{
					temp.Add(new ListItem()
					{
						DisplayName = AppResources.Label_TalkMode_Simultaneous,
						Item = AppResources.Label_TalkMode_Simultaneous,
					});
				}
			}

			// リストが記録されたら、記録されたリストを使って表示リストを作成する。
			if (temp != null)
			{
				lock (this._listSync)
				{
					// The AllListItems setter already filters the list and selects the first
					// visible row; the next line sets that selection again.
					this.AllListItems = temp;

					this.SelectedListItem = this.ListItems.FirstOrDefault();
				}
			}
			// リストが作成されなかった場合は、リストと選択項目を解除する。
			else {
				lock (this._listSync)
				{
					// With a null full list, ExtractListItem returns null, so ListItems and
					// BindingListItems both become null.
					this.AllListItems = null;
					this.SelectedListItem = null;
				}
			}
		}

		/// <summary>
		/// Forces the CollectionView to remeasure by switching VerticalOptions to Start and back.
		/// Skipped until the view assigns ContactListView.
		/// </summary>
		private void RecalcListHeight()
		{
			if (this.ContactListView != null)
			{
				LayoutOptions temp = this.ContactListView.VerticalOptions;
				this.ContactListView.VerticalOptions = LayoutOptions.Start;
				this.ContactListView.VerticalOptions = temp;
			}
		}

		#endregion

		#region マスターリストのリストアイテムのクラス定義

		/// <summary>
		/// Index-data pair which represents an item of a list.
		/// </summary>
		public class ListItem : ViewModelBase
		{

			/// <summary>
			/// アイテムの情報（ユーザーエージェントかグループ）を取得します。
			/// </summary>
			public object Item { get; set; }

			/// <summary>
			/// The shown text, and the only field the keyword filter examines.
			/// </summary>
			public string DisplayName { get; set; }

			/// <summary>
			/// Item の背景色を取得、または設定します。
			/// </summary>
			public Color BackgroundColor
			{
				get { return this._backgroundColor; }
				set
				{
					// Raises a change on every set, even for an equal value, so the row's visuals
					// follow SelectedListItem.
					this._backgroundColor = value;
					this.OnPropertyChanged();
				}
			}

			/// <summary>
			/// Item の背景色。
			/// </summary>
			private Color _backgroundColor = Colors.Transparent;
		}

		#endregion

		#region iphone対応・HardKeyの連動

		/// <summary>
		/// HardKeyイベントを処理する。
		/// </summary>
		/// <param name="keyEvent"></param>
		/// <returns></returns>
		public string HandleKeyEvent(string keyEvent)
		{
EventLogger.LogTrace("iMESH", $"ContactListModel.HandleKeyEvent KeyCode={keyEvent}");

			// Returns an empty string when the key is handled here. Returns the key name when the
			// caller should act, as with CenterKeyDown on a selected row or Back outside search
			// editing.
			switch (keyEvent)
			{
				case "RightKeyDown":

					// 入力可能ならば、文字カーソルを右へ移動する。
					if (this.IsSearchValid)
					{
						// Moves only the text cursor; the left move below stops at 0.
						this.EntrySearchKeyword.CursorPosition = this.EntrySearchKeyword.CursorPosition + 1;
					}

					// キーイベントの伝播を止めるため、空文字列を返す。
					return string.Empty;

				case "LeftKeyDown":

					// 入力可能ならば、文字カーソルを左へ移動する。
					if (this.IsSearchValid)
					{
						this.EntrySearchKeyword.CursorPosition = this.EntrySearchKeyword.CursorPosition > 0 ? this.EntrySearchKeyword.CursorPosition - 1 : 0;
					}

					// キーイベントの伝播を止めるため、空文字列を返す。
					return string.Empty;

				// Up and Down pass the keyword, not the selection, as the position to step from;
				// see MovePrev and MoveNext.
				case "UpKeyDown":

					// リストの上のアイテムを選択する。
					this.MovePrev(this.SearchKeyword);

					// キーイベントの伝播を止めるため、空文字列を返す。
					return string.Empty;

				case "DownKeyDown":
					// リストの下のアイテムを選択する。
					this.MoveNext(this.SearchKeyword);

					// キーイベントの伝播を止めるため、空文字列を返す。
					return string.Empty;

				// While the keyboard is showing, Center is consumed here so it cannot act on the
				// selection; without a selection it is consumed too.
				case "CenterKeyDown":
					// キーボード表示状態であるならば、相手先選択は促さない。
					if (this.IsKeyboardVisible())
					{
						return string.Empty;
					}

					// 選択項目がない場合は何もしない。
					if (this.SelectedListItem is null)
					{
						return string.Empty;
					}
					// 選択項目がある場合は、キーイベントをそのまま返す。
					return "CenterKeyDown";

				case "CenterKeyUp":
					// キーボード表示中ならば、キーボードを閉じる。
					if (this.IsKeyboardVisible())
					{
						DependencyService.Get<IApplicationService>().HideKeyboard(this.EntrySearchKeyword);
					}

					return string.Empty;

				case "Back":

					// 検索入力中で、キーワードがある場合は、末尾の1文字を削除する。
					if (this.IsSearchValid && !(this.SearchKeyword.Length == 0))
					{
						// Assigning through SearchKeyword refilters the list and resets the
						// selection to the first row.
						this.SearchKeyword = this.SearchKeyword.Substring(0, this.SearchKeyword.Length - 1);
					}
					// キーボード表示中のバックは、検索キーワードを消去し、キーボードを閉じる。
					else if (this.IsKeyboardVisible())
					{
						this.SearchKeyword = string.Empty;

						DependencyService.Get<IApplicationService>().HideKeyboard(this.EntrySearchKeyword);
					}
					else
					{
						return "Back";
					}
					// キーイベントの伝播を止めるため、空文字列を返す。
					return string.Empty;

				case "SharpKeyDown":
					if (this.IsSearchValid)
					{
						// Appending "#" makes the keyword non-numeric, so the filter switches from
						// code-prefix matching to substring matching.
						this.SearchKeyword += "#";
					}
					return string.Empty;

				case "AstKeyDown":
					// キーイベントの伝播を止めるため、空文字列を返す。
					return string.Empty;

				case "AstKeyUp":
EventLogger.LogTrace("iMESH", $"ContactListModel.HandleKeyEvent<AstKeyUp> keyEvent={keyEvent}");
					// The star key switches to direct text entry on release; the key-down event is
					// only consumed.
					this.ChangeInputMode();
					// キーイベントの伝播を止めるため、空文字列を返す。
					return string.Empty;

				case "EndcallKeyDown":
					// キーボード表示中ならば、検索キーワードを消去し、キーボードを閉じる。
					if (this.IsKeyboardVisible())
					{
						this.SearchKeyword = string.Empty;

						DependencyService.Get<IApplicationService>().HideKeyboard(this.EntrySearchKeyword);
					}
					else
					{
						// End-call is reported to the caller as Back unless the keyboard is up. In
						// that case it clears the keyword and hides the keyboard instead.
						return "Back";
					}

					return string.Empty;

				default:

					return string.Empty;
			}
		}

		/// <summary>
		/// ダイヤル押下イベントを処理します。
		/// </summary>
		/// <param name="keyEvent">ダイヤル押下イベント。</param>
		/// <returns>処理によって戻るページの名前。
		/// 戻る処理を行わない場合は空文字列。</returns>
		public string HandleNumKeyEvent(NumKeyEventArgs keyEvent)
		{
			if (this.IsSearchValid)
			{
				// Each digit goes through the SearchKeyword setter, so every press refilters the
				// list and reselects the first row.
				this.SearchKeyword = this.SearchKeyword + keyEvent.Num.ToString();
			}
			return string.Empty;
		}

		/// <summary>
		/// 検索キーワードをリセットする。
		/// </summary>
		public void ResetSearchKey()
		{
			this.SearchKeyword = string.Empty;
		}
		#endregion

		#region wake対応　・同上関連パラメタの定義

		/// <summary>
		/// 入力方法切り替え。
		/// </summary>
		private void ChangeInputMode()
		{
			// 入力可能状態でない場合は処理を行わない。
			if (!this.IsSearchValid)
			{
				// Without search enabled, the entry is neither made editable nor focused.
				return;
			}

			// 編集可能状態をセット
			this.IsSearchInputTransparent = false;

			// ユーザ編集に移る。
			this.EntrySearchKeyword.Focus();
		}
		#endregion

		/// <summary>
		/// ソフトウェアキーボード入力中かどうかを判定する。
		/// </summary>
		/// <returns></returns>
		private bool IsKeyboardVisible()
		{
			// Infers the soft keyboard from layout: the grid counts as shrunk by the keyboard when
			// its height is below MaxViewlistHeight. LayoutGrid must be assigned whenever
			// ContactListView is.
			if (this.IsSearchValid && this.ContactListView != null && this.LayoutGrid.Height < this.MaxViewlistHeight)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// View references assigned by the owning view. The key handlers dereference
		/// EntrySearchKeyword without a null check whenever IsSearchValid is true.
		/// </summary>
		internal CustomEntry EntrySearchKeyword { get; set; }
		/// <summary>
		/// Full list height, used as the threshold in IsKeyboardVisible.
		/// </summary>
		internal double MaxViewlistHeight { get; set; } = 0;
		internal CollectionView ContactListView { get; set; } = default;
		internal Grid LayoutGrid { get; set; } = default;

		/// <summary>
		/// Search starts disabled, so digit and cursor keys are ignored until the view enables it.
		/// </summary>
		private bool _isSearchValid = false;
		/// <summary>
		/// Starts empty, so the first load shows the unfiltered list.
		/// </summary>
		private string _searchKeyword = string.Empty;

		private bool _isSearchInputTransparent = false;
	}
}
