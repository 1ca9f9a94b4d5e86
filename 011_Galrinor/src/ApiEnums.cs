namespace Galrinor;

/// <summary>
/// チャットビューのレイアウト種別です。
/// </summary>
public enum ChatViewLayouts
{
    /// <summary>
    /// Chat layouts mirror the first four GalrinorViewLayouts names but have no HighReso member, so the
    /// two enums differ from the fifth value on.
    /// </summary>
    Phone,
    Tablet,
    Handy,
    IM530,
    /// <summary>
    /// The screens' name for the posts' own layout; none of the device layouts.
    /// </summary>
    BoardToast,
}

/// <summary>
/// 通話モードの種類です。
/// </summary>
public enum DialModes
{
    /// <summary>
    /// 個別
    /// </summary>
    Personal,
    /// <summary>
    /// グループ／チャンネル
    /// </summary>
    Group,
    /// <summary>
    /// ALL
    /// </summary>
    All,
    /// <summary>
    /// オペレータ
    /// </summary>
    Operator,
    /// <summary>
    /// 周囲通話
    /// </summary>
    Around,
    /// <summary>
    /// モニタリング通話
    /// </summary>
    Monitoring,
    // The names the handset screens use (aliases).
    Individual = Personal,
    PersonalCall = Personal,
    Wide = Group,
    GroupCall = Group,
    Simultaneous = All,
    TalkModeAll = All,
    Dispatcher = Operator,
    TalkModeDispatcher = Operator,
    TalkModeAround = Around,
    AttendantCall = Monitoring,
    /// <summary>
    /// Input kinds of the first dial screen that no call mode here stands for.
    /// </summary>
    UID = 100,
    SINGLE_LIST,
    GROUP_LIST,
    CONTACT,
    LIBRARY,
    CUSTOM,
    DIRECT,
}

/// <summary>
/// 強制呼出しのための発信方法
/// </summary>
public enum ForceCallMethod : byte
{
    /// <summary>
    /// 無線機のセンターキーで発信する
    /// </summary>
    CallWithCenterKey = 0,
    /// <summary>
    /// 指定された発信先に発信する
    /// </summary>
    DifferentDestinations = 1,
}

/// <summary>
/// グループ種別
/// </summary>
public enum GroupTypes
{
    /// <summary>
    /// グループ
    /// </summary>
    Group,
    /// <summary>
    /// チャンネル
    /// </summary>
    Channel,
    // The names the handset screens use (aliases).
    Fixed = Group,
    User = Group,
    PTT = Group,
    PresetAreaChannel = Channel,
    CREATED = Channel,
    /// <summary>
    /// A single member, not a group.
    /// </summary>
    Individual,
}

/// <summary>
/// 通話時の端末の表示の状態を表す列挙帰です。
/// </summary>
public enum DisplayStatus
{
    /// <summary>
    /// 準備中
    /// </summary>
    Preparation,
    /// <summary>
    /// 接続中
    /// </summary>
    Connecting,
    /// <summary>
    /// 送話待機
    /// </summary>
    Waiting,
    /// <summary>
    /// 送話準備
    /// </summary>
    TalkPreparation,
    /// <summary>
    /// 送話中
    /// </summary>
    Speaking,
    /// <summary>
    /// 受話中
    /// </summary>
    Listening,
    /// <summary>
    /// 電話併用モードの通話中
    /// </summary>
    PhoneTalking,
    // The names the handset's talk screen uses (aliases; its keys stay distinct).
    Conning = Connecting,
    GalrinorConnStatusOn = Waiting,
    Speaing = Speaking,
    Talking = Listening,
    WaitTalk = PhoneTalking,
    /// <summary>
    /// Not connected to the session server.
    /// </summary>
    GalrinorConnStatusOff,
}

/// <summary>
/// ヘッダータイプを表す列挙型です。
/// </summary>
public enum HeaderKind
{
    /// <summary>
    /// ヘッダーを表示しない
    /// </summary>
    None,
    /// <summary>
    /// 案内音声の接続状態を表示されるヘッダー
    /// </summary>
    ConnectionStatus
}

/// <summary>
/// メニューコンテンツに表示するコンテンツの種類です。
/// </summary>
public enum MenuContents
{
    /// <summary>
    /// オペレータ一覧
    /// </summary>
    Operator,
    /// <summary>
    /// ALL一覧
    /// </summary>
    All,
    /// <summary>
    /// 個別一覧
    /// </summary>
    Personal,
    /// <summary>
    /// 個別一覧：電話番号
    /// </summary>
    Tel,
    /// <summary>
    /// グループ一覧
    /// </summary>
    Group,
    /// <summary>
    /// チャンネル一覧
    /// </summary>
    Channel,
    /// <summary>
    /// 周囲一覧
    /// </summary>
    Around,
    /// <summary>
    /// モニタリング通話
    /// </summary>
    Monitoring,
    /// <summary>
    /// GALRINOR/MLOCA一覧
    /// </summary>
    MlocaChat,
    // The names the handset screens use (aliases).
    Dispatcher = Operator,
    Individual = Personal,
    Phone = Tel,
    Chat = MlocaChat,
}

/// <summary>
/// 起動方法の列挙型です。
/// </summary>
public enum StartupModes
{
    /// <summary>
    /// None is the default value (zero), so an unset startup mode reads as None rather than Ptt.
    /// </summary>
    None,
    Ptt,
    ZoneList = None,
    StartupOnPtt = Ptt,
}

/// <summary>
/// Layout of the main GALRINOR screen. HighReso exists only here and not in ChatViewLayouts, so a
/// by-name conversion between the two has no target for it.
/// </summary>
public enum GalrinorViewLayouts
{
    Phone,
    Tablet,
    Handy,
    IM530,
    HighReso,
    // The names the handset screens use for these layouts (aliases).
    Controler = Handy,
    Type_3 = IM530,
    Portrait = Phone,
    Single = Phone,
}

/// <summary>
/// Vpt画面のズーム設定
/// </summary>
public enum GalrinorViewResolution
{
    /// <summary>
    /// 標準
    /// </summary>
    Normal,
    /// <summary>
    /// 高解像度
    /// </summary>
    High,
}

/// <summary>
/// 発信状態の列挙型です。
/// </summary>
public enum TalkStatus
{
    /// <summary>
    /// Waiting is the zero value, so a newly created or unset talk status reads as Waiting.
    /// </summary>
    Waiting,
    CallRequest,
    Calling,
    Listening,
    Speaking,
    PhoneTalking,
    Connected,
    DisConnecting,
    CannotCall,
    // The names the handset's talk screen uses (aliases).
    Wait = Waiting,
    TalkStateNone = Waiting,
    Incoming = CallRequest,
    TalkStart = Listening,
    Talking = Speaking,
    TalkStartFromPhone = PhoneTalking,
}

/// <summary>
/// 利用リージョン
/// </summary>
public enum UsageRegions
{
    /// <summary>
    /// 日本
    /// </summary>
    JP,
    /// <summary>
    /// US
    /// </summary>
    US,
    Japan = JP,
    Default = JP,
    Overseas = US,
    /// <summary>
    /// A region the chat screen tests for; none the licence screen offers.
    /// </summary>
    Telrivia_iBorB = 100,
}

/// <summary>
/// <see cref="VolumeGauge"/> の表示状態の列挙型です。
/// </summary>
public enum VolumeGaugeState
{
    /// <summary>
    /// OFF is the zero value, so an unset gauge state is hidden.
    /// </summary>
    OFF,
    ON
}
