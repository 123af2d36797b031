/*
 * Reads a touch controller through the Atmel.Hid raw HID library, works out which configuration
 * profile it carries, and rewrites that profile from an .xcfg file when asked. At load the window
 * finds the device, reads its object table into the per-object address fields, decodes the version
 * text in the T38 block into a manufacturer type and a profile name, and then picks the newest
 * matching files from the profile folder. A button press or a command-line action parses the
 * chosen file into one byte image and writes it at the T68 address. It then sends a backup command
 * and a calibrate command and polls for T6 status messages. Each device call subscribes a one-shot
 * completion handler and polls it with short delays, and results pass between methods through
 * shared fields such as g_dataBuffer, g_manType and the g_*ConfigFileName names, so the load steps
 * must run in their fixed order.
 */
using Atmel.Hid;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Text;
using System.Threading.Tasks;
using System.IO;
using Microsoft.Win32;
using System.Reflection;

namespace TouchScreenProfiles
{
    public partial class MainWindow : Window
    {
        private string g_targetExe;
        /// <summary>
        /// Names of the newest files for each of the five profile types, filled by CheckForProfiles
        /// from g_targetDir using the pattern set for g_manType. A name stays null when its pattern
        /// matched no file, and CheckForProfiles turns that into missingProfileFiles.
        /// </summary>
        private string g_fstConfigFileName;
        private string g_finConfigFileName;
        private string g_styConfigFileName;
        private string g_wetConfigFileName;
        private string g_gloveConfigFileName;
        private string g_pelneroProfileFileName;
        /// <summary>
        /// Leading part of the controller's version text, cut by GetVersion; its length depends on
        /// the prefix branch: 7 characters for DW, 11 for FW, and 19 or 22 for the short and long
        /// US forms.
        /// </summary>
        private string g_dawarVerStr;
        /// <summary>
        /// Profile name shown in the header, built by GetVersion as a 15-character slice with 'v'
        /// inserted at index 9, so it is 16 characters long; OnCmdIDInfo cuts it at the fixed
        /// positions 10 and 13.
        /// </summary>
        private string g_pelneroVerStr;
        /// <summary>
        /// Three-letter profile type cut from characters 5 to 7 of g_pelneroVerStr; OnLoad compares
        /// it with FST, FIN, STY, WET and GLV and forces FST when none of them matches.
        /// </summary>
        private string g_profileType;
        /// <summary>
        /// Set by UpdateModeFromRegistry from the machine registry; a value outside its known list
        /// becomes g_Generic, which gets the blue accent and no logo in OnLoad.
        /// </summary>
        private string g_osType;

        /// <summary>
        /// User-facing texts assigned from Properties.Resources at the start of OnLoad; they are
        /// null until then, so a message box that uses one of them before OnLoad shows no text.
        /// </summary>
        private string g_noTouchCtrl;
        private string g_targetExeMissing;
        private string g_profileUpdateFailed;
        private string g_profileUpdateToQuickFail;
        private string g_profileUpdateTimeOutFail;
        private string g_profileFinStyUpdating;
        private string g_profileFingerUpdating;
        private string g_profileStylusUpdating;
        private string g_profileWetUpdating;
        private string g_profileWetBluntStylus;
        private string g_profileGloveUpdating;
        private string g_profileGloveBluntStylus;
        private string g_versionGetFailed;
        private string g_noProfileVersion;
        private string g_invalidProfileType;
        private string g_failedToFindProfiles;
        private string g_profileVerMismatch;
        private string g_profileNoPreviousVer;
        private string g_enableFailed;
        private string g_disableFailed;
        private string g_progTimeout;
        private string g_progToShort;
        private string g_msgCaption;
        private string g_badManType;
        private string g_errorFromDll;

        /// <summary>
        /// Result of the most recent successful readMxtCtrl; each read replaces it, so a caller
        /// must use it before the next read, as readMxtObjectList does when it first reads the
        /// entry count and then the table.
        /// </summary>
        private byte[] g_dataBuffer;
        /// <summary>
        /// Payload of the latest device message; MessageReceived compares byte 0 with g_T6ReportID
        /// and keeps byte 1 as a command status.
        /// </summary>
        private byte[] g_msgBuffer;
        /// <summary>
        /// Command scratch buffer for the T6 writers; only byte 0 goes to the device because each
        /// writer passes g_oneCount as the length.
        /// </summary>
        private byte[] g_T6Data;
        private byte[] g_T38Data;
        /// <summary>
        /// Lines of the selected .xcfg file. GetProfileFile replaces the 3000-entry array from
        /// OnLoad with the file's own lines, so the parser's index limit is the file's line count.
        /// </summary>
        private string[] g_profileContents;
        /// <summary>
        /// Next free position in g_profileUpdateBuff during parsing; when the last section ends it
        /// equals the image length, which is copied into g_imageSize.
        /// </summary>
        private int g_profileUpdateBuffIndex;
        /// <summary>
        /// Byte image of one profile, 4096 bytes, filled section after section by GetObjectData;
        /// every parsed section of a file has to fit in it together.
        /// </summary>
        private byte[] g_profileUpdateBuff;
        /// <summary>
        /// Values from the OBJECT_ADDRESS= and OBJECT_SIZE= lines of the section being parsed; if a
        /// tag line does not match, the value from the previous section is kept.
        /// </summary>
        private int g_objectAddress;
        private int g_objectSize;
        /// <summary>
        /// Device address where the whole image is written, taken from the T68 section. While it is
        /// 0, parseXCFGFile ignores generic section headers, so nothing before the T68 section
        /// enters the image.
        /// </summary>
        private int g_imageBaseAddr;
        /// <summary>
        /// Byte count of the finished image, set when the T113 section ends; UpdateProfile passes
        /// it to writeMxtCtrl, which sends only that many bytes of the 4096-byte buffer.
        /// </summary>
        private int g_imageSize;
        /// <summary>
        /// Line cursor into g_profileContents, shared by parseXCFGFile, GetAddrSize and
        /// GetObjectData. The two helpers advance it before each read, and parseXCFGFile reads the
        /// line it points at, so between calls it names the line last consumed.
        /// </summary>
        private int g_strCount;
        private string g_currentStr;

        /// <summary>
        /// True only while the T100 section's data lines are parsed; it switches GetObjectData to
        /// signed parsing for the four clip offsets.
        /// </summary>
        private bool g_bIsT100;
        /// <summary>
        /// Latches after the first successful enableMessagesCtrl, so later profile updates in the
        /// same run skip the enable step.
        /// </summary>
        private bool g_bMsgsEnabled;
        /// <summary>
        /// Set by MessageReceived after it stores a T6 status and cleared by T6MsgCheck; because
        /// the count is incremented before the gate is set, the gate being true means g_T6MsgCnt is
        /// at least 1.
        /// </summary>
        private bool g_T6MsgGate;
        /// <summary>
        /// Number of T6 statuses stored since the last T6MsgCheck; that check resets it to 0.
        /// </summary>
        private int g_T6MsgCnt;
        /// <summary>
        /// T6 status bytes in arrival order, 64 slots, cleared by every T6MsgCheck that finds the
        /// gate set.
        /// </summary>
        private byte[] g_T6MsgStatus;

        /// <summary>
        /// Each block below holds the start address, size, instances byte and report-ID count of
        /// one object type, copied from the controller's object table by readMxtObjectList.
        /// GetVersion uses the T38 address, enableMessagesCtrl uses the T5 address and size, and
        /// the command writers use the T6 address.
        /// </summary>
        private UInt16 g_T37Address;
        private byte g_T37Size;
        private byte g_T37instances;
        private byte g_T37numReportIDs;

        private UInt16 g_T44Address;
        private byte g_T44Size;
        private byte g_T44instances;
        private byte g_T44numReportIDs;

        private UInt16 g_T5Address;
        private byte g_T5Size;
        private byte g_T5instances;
        private byte g_T5numReportIDs;

        private UInt16 g_T6Address;
        private byte g_T6Size;
        private byte g_T6instances;
        private byte g_T6numReportIDs;
        /// <summary>
        /// First report ID given to the T6 object; MessageReceived treats a message as a command
        /// status only when its byte 0 equals this value.
        /// </summary>
        private byte g_T6ReportID;

        private UInt16 g_T68Address;
        private byte g_T68Size;
        private byte g_T68instances;
        private byte g_T68numReportIDs;

        private UInt16 g_T38Address;
        private byte g_T38Size;
        private byte g_T38instances;
        private byte g_T38numReportIDs;

        private UInt16 g_T71Address;
        private byte g_T71Size;
        private byte g_T71instances;
        private byte g_T71numReportIDs;

        private UInt16 g_T110Address;
        private byte g_T110Size;
        private byte g_T110instances;
        private byte g_T110numReportIDs;

        private UInt16 g_T7Address;
        private byte g_T7Size;
        private byte g_T7instances;
        private byte g_T7numReportIDs;

        private UInt16 g_T8Address;
        private byte g_T8Size;
        private byte g_T8instances;
        private byte g_T8numReportIDs;

        private UInt16 g_T15Address;
        private byte g_T15Size;
        private byte g_T15instances;
        private byte g_T15numReportIDs;
        private byte g_T15ReportIDMin;
        private byte g_T15ReportIDMax;

        private UInt16 g_T18Address;
        private byte g_T18Size;
        private byte g_T18instances;
        private byte g_T18numReportIDs;

        private UInt16 g_T19Address;
        private byte g_T19Size;
        private byte g_T19instances;
        private byte g_T19numReportIDs;
        private byte g_T19ReportID;

        private UInt16 g_T25Address;
        private byte g_T25Size;
        private byte g_T25instances;
        private byte g_T25numReportIDs;

        private UInt16 g_T40Address;
        private byte g_T40Size;
        private byte g_T40instances;
        private byte g_T40numReportIDs;

        private UInt16 g_T42Address;
        private byte g_T42Size;
        private byte g_T42instances;
        private byte g_T42numReportIDs;
        /// <summary>
        /// Report ID range of T42, from the running report-ID tally in readMxtObjectList.
        /// </summary>
        private byte g_T42ReportIDMin;
        private byte g_T42ReportIDMax;

        private UInt16 g_T43Address;
        private byte g_T43Size;
        private byte g_T43instances;
        private byte g_T43numReportIDs;

        private UInt16 g_T46Address;
        private byte g_T46Size;
        private byte g_T46instances;
        private byte g_T46numReportIDs;

        private UInt16 g_T47Address;
        private byte g_T47Size;
        private byte g_T47instances;
        private byte g_T47numReportIDs;

        private UInt16 g_T56Address;
        private byte g_T56Size;
        private byte g_T56instances;
        private byte g_T56numReportIDs;

        private UInt16 g_T61Address;
        private byte g_T61Size;
        private byte g_T61instances;
        private byte g_T61numReportIDs;

        private UInt16 g_T65Address;
        private byte g_T65Size;
        private byte g_T65instances;
        private byte g_T65numReportIDs;

        private UInt16 g_T70Address;
        private byte g_T70Size;
        private byte g_T70instances;
        private byte g_T70numReportIDs;

        private UInt16 g_T72Address;
        private byte g_T72Size;
        private byte g_T72instances;
        private byte g_T72numReportIDs;

        private UInt16 g_T77Address;
        private byte g_T77Size;
        private byte g_T77instances;
        private byte g_T77numReportIDs;

        private UInt16 g_T78Address;
        private byte g_T78Size;
        private byte g_T78instances;
        private byte g_T78numReportIDs;

        private UInt16 g_T79Address;
        private byte g_T79Size;
        private byte g_T79instances;
        private byte g_T79numReportIDs;

        private UInt16 g_T80Address;
        private byte g_T80Size;
        private byte g_T80instances;
        private byte g_T80numReportIDs;

        private UInt16 g_T92Address;
        private byte g_T92Size;
        private byte g_T92instances;
        private byte g_T92numReportIDs;

        private UInt16 g_T93Address;
        private byte g_T93Size;
        private byte g_T93instances;
        private byte g_T93numReportIDs;

        private UInt16 g_T95Address;
        private byte g_T95Size;
        private byte g_T95instances;
        private byte g_T95numReportIDs;

        private UInt16 g_T96Address;
        private byte g_T96Size;
        private byte g_T96instances;
        private byte g_T96numReportIDs;

        private UInt16 g_T97Address;
        private byte g_T97Size;
        private byte g_T97instances;
        private byte g_T97numReportIDs;

        private UInt16 g_T98Address;
        private byte g_T98Size;
        private byte g_T98instances;
        private byte g_T98numReportIDs;

        private UInt16 g_T100Address;
        private byte g_T100Size;
        private byte g_T100instances;
        private byte g_T100numReportIDs;
        /// <summary>
        /// Report ID range of T100 from the same tally; note that g_T100numReportIDs is stored as
        /// the table byte minus 2.
        /// </summary>
        private byte g_T100ReportIDMin;
        private byte g_T100ReportIDMax;

        private UInt16 g_T104Address;
        private byte g_T104Size;
        private byte g_T104instances;
        private byte g_T104numReportIDs;

        private UInt16 g_T108Address;
        private byte g_T108Size;
        private byte g_T108instances;
        private byte g_T108numReportIDs;

        private UInt16 g_T109Address;
        private byte g_T109Size;
        private byte g_T109instances;
        private byte g_T109numReportIDs;

        private UInt16 g_T111Address;
        private byte g_T111Size;
        private byte g_T111instances;
        private byte g_T111numReportIDs;

        private UInt16 g_T112Address;
        private byte g_T112Size;
        private byte g_T112instances;
        private byte g_T112numReportIDs;

        private UInt16 g_T113Address;
        private byte g_T113Size;
        private byte g_T113instances;
        private byte g_T113numReportIDs;

        // backup ctrl indexes
        private const int g_T37objectID = 37;
        /// <summary>
        /// Type numbers that readMxtObjectList matches against byte 0 of each object table entry;
        /// entries whose type is not listed here fall to the default case and are skipped.
        /// </summary>
        private const int g_T44objectID = 44;
        private const int g_T5objectID = 5;
        private const int g_T6objectID = 6;
        private const int g_T68objectID = 68;
        private const int g_T38objectID = 38;
        private const int g_T71objectID = 71;
        private const int g_T110objectID = 110;

        // calibrate ctrl indexes
        private const int g_T7objectID = 7;
        private const int g_T8objectID = 8;
        private const int g_T15objectID = 15;
        private const int g_T18objectID = 18;
        private const int g_T19objectID = 19;
        private const int g_T25objectID = 25;
        private const int g_T40objectID = 40;
        private const int g_T42objectID = 42;
        private const int g_T43objectID = 43;
        private const int g_T46objectID = 46;
        private const int g_T47objectID = 47;
        private const int g_T56objectID = 56;
        private const int g_T61objectID = 61;
        private const int g_T65objectID = 65;
        private const int g_T70objectID = 70;
        private const int g_T72objectID = 72;
        private const int g_T77objectID = 77;
        private const int g_T78objectID = 78;
        private const int g_T79objectID = 79;
        private const int g_T80objectID = 80;
        private const int g_T92objectID = 92;
        private const int g_T93objectID = 93;
        private const int g_T95objectID = 95;
        private const int g_T96objectID = 96;
        private const int g_T97objectID = 97;
        private const int g_T98objectID = 98;
        private const int g_T100objectID = 100;
        private const int g_T104objectID = 104;
        private const int g_T108objectID = 108;
        private const int g_T109objectID = 109;
        private const int g_T111objectID = 111;
        private const int g_T112objectID = 112;
        private const int g_T113objectID = 113;

        // offsets to objectUtable
        private const int g_ObjNumAddr = 6;
        /// <summary>
        /// Length used for the single-byte read of the entry count and for every one-byte T6
        /// command write.
        /// </summary>
        private const int g_oneCount = 1;
        /// <summary>
        /// Each object table entry is 6 bytes: type, address low byte, address high byte, size
        /// byte, instances byte and report IDs per instance; readMxtObjectList reads them at
        /// offsets 0 to 5 of each entry.
        /// </summary>
        private const int g_objTblSize = 6;
        /// <summary>
        /// The table starts at device address 7, right after address 6, which holds the entry
        /// count; a table of n entries therefore covers 6 × n bytes from address 7.
        /// </summary>
        private const int g_objBaseAddr = 7;

        // used to clip Touch XY values to proper range
        private const int XLOCLIP = 11;
        /// <summary>
        /// Register offsets inside the T100 section whose single-byte values are parsed as signed
        /// decimals; a negative value such as -3 is stored as 0x100 - 3 = 253.
        /// </summary>
        private const int XHICLIP = 12;
        private const int YLOCLIP = 22;
        private const int YHICLIP = 23;

        // Touch Configuration commands used when sending a T6 message command over I2C
        private const int ResetOffset = 0;
        /// <summary>
        /// T6 command registers relative to g_T6Address: reset at +0, backup at +1, calibrate at
        /// +2. The command bytes below are written to them one byte at a time by resetTouchCtrl,
        /// nvramPrgCtrl and touchCalibrate.
        /// </summary>
        private const int BackupNVRAMOffset = 1;
        private const int CalibrateOffset = 2;
        private const byte SoftRESETCmd = 0x01;
        private const byte NVRAMPrgCmd = 0x55;
        private const byte CalibrateCmd = 0x02;
        private const byte resetStatus = 0x80;
        private const byte calibrateStatus = 0x10;

        // size of the T38 user data block
        private const int t38Size = 64;

        /// <summary>
        /// Manufacturer type set by GetVersion, 1 to 7 below. It stays 0 when a DW or FW prefix
        /// matches no known seven-character code; CheckForProfiles then finds no files and the load
        /// ends with missingProfileFiles.
        /// </summary>
        private int g_manType = 0;

        #region Touch Controller Man. Type

        // Touch Controller Manf. Type
        //
        private const int dawarOrig = 1;
        /// <summary>
        /// Each value selects one set of five file patterns in CheckForProfiles: 1 to 3 the M2TP
        /// -00, -01 and -02 sets, and 4 to 7 the M3TP -03 to -06 sets.
        /// </summary>
        private const int dawarManA = 2;
        private const int dawarManB = 3;
        private const int usmpMcpA2 = 4;
        private const int usmpMavB1 = 5;
        private const int usmpMavC1 = 6;
        private const int usmpMavG0 = 7;
        #endregion

        #region Status defines
        // status defines
        private const int processSuccess = 0;
        /// <summary>
        /// Result codes from GetVersion and CheckForProfiles; OnLoad goes on only with
        /// processSuccess and closes the window for each of the other four, after a message unless
        /// nouser is set.
        /// </summary>
        private const int missingProfileFiles = 64429;
        private const int badManType = 64430;
        private const int processFail = 44778;
        private const int missingVersion = 21301;
        #endregion

        #region Color Scheme

        // Velviza theme colors
        // Velviza Blue #0076D7
        //
        private Color g_velvizaBlueColor = Color.FromArgb(0xFF, 0x00, 0x76, 0xD7);

        // Orange #EE7600
        //
        private Color g_velvizaOrangeColor = Color.FromArgb(0xFF, 0xEE, 0x76, 0x00);
        /// <summary>
        /// Accent colour chosen by UpdateModeFromRegistry from the OS type; used for the header
        /// text and for the button of the profile that matches the device.
        /// </summary>
        private Color g_accentColor;

        // GrayScale
        //
        private Color g_buttonFaceNotSelectedColor = Color.FromArgb(0xFF, 0x6a, 0x6a, 0x6a);
        /// <summary>
        /// Lighter grey that marks the pressed button while its update runs; when the handler
        /// finishes, it is replaced by the accent colour.
        /// </summary>
        private Color g_buttonFaceSelectedColor = Color.FromArgb(0xFF, 0xB4, 0xB4, 0xB4);

        // RBG
        //
        private Color g_textProblemColor = Color.FromArgb(0xFF, 0xFF, 0x00, 0x00);
        /// <summary>
        /// Marks the button and the header when the controller's stored profile name differs from
        /// the newest file of its type, or when no known type was found.
        /// </summary>
        private Color g_verMismatchColor = Color.FromArgb(0xFF, 0xEE, 0x00, 0x76);
        #endregion

        #region Version Defines

        // For Version String
        //
        // Velviza Customized Version String 
        // 1: All Caps "I2C Conformal Coating" identifies solder region 
        // 2: Double chamfer represents battery power and "typical wet" 
        // 3: Single chamfer represents USB power and "typical dry"
        //    Example: 0 A I2CCC AAA Rel 000
        // only 'double chamfer' out of the box would be: 0 A I2CCC 00 1 000
        const int versionStrStart = 0;
        const int versionBeginOffset = 257;
        const int versionEndOffset = 114;

        // "AAA " or first 3 bytes of "AAA Release ######"
        //
        const int versionEndLength = 3;

        #endregion

        #region OEM2 Offsets

        // OEM2 DAWAR and PELNERO Profile Version Offset into the
        // Version String array
        //
        const int dawarVerOffset = 7;
        /// <summary>
        /// Index at which 'v' is inserted into the 15-character profile slice: M2TP-FST-00.nnn
        /// becomes M2TP-FST-v00.nnn. The button handlers insert at the same index in the file name.
        /// </summary>
        const int pelneroVerOffset = 9;
        const int pelneroShortVerOffset = 4;
        /// <summary>
        /// Length of the leading version text kept in g_dawarVerStr when the prefix is FW.
        /// </summary>
        const int pelneroNewVerOffset = 11;
        /// <summary>
        /// Lengths kept in g_dawarVerStr for US text: 22 characters in the long form and 19 in the
        /// short form whose character 20 is 'M'.
        /// </summary>
        const int pelneroUSMICROVerOffset = 22;
        const int pelneroUSMICROShortVerOffset = 19;
        /// <summary>
        /// GetVersion drops the first 5 characters of g_pelneroVerStr and then the 8 that follow
        /// the next 3, which leaves characters 5 to 7, the profile type.
        /// </summary>
        const int pelneroTypeOffset = 5;
        const int pelneroTypeEndClean = 8;
        /// <summary>
        /// Inserting '.xcfg' at index 15 of a 15-character slice appends it, giving a name such as
        /// M2TP-FST-00.nnn.xcfg that can be compared with the names CheckForProfiles found.
        /// </summary>
        const int pelneroFileNameOffset = 15;

        #endregion

        // process exit wait times
        private const int waitHasExitTimeout = 500;
        private const int hasExitTimer = 190;

        /// <summary>
        /// Set from the shell's TabletMode value when the window is constructed; false when the
        /// value or its key is missing or cannot be read.
        /// </summary>
        private bool tabletModeEnabled;

        /// <summary>
        /// Full command line from Environment.GetCommandLineArgs, so index 0 is the program path
        /// and the keywords follow it.
        /// </summary>
        private string[] g_cmdLineArgs;
        /// <summary>
        /// True keeps the window open after a command-line action ('open', or no state keyword at
        /// all); false closes it ('close').
        /// </summary>
        private bool g_cmdLineAppState;
        /// <summary>
        /// Set by 'silent'; together with g_cmdLineNoUser it skips all button and header changes
        /// and the message boxes that check nouser.
        /// </summary>
        private bool g_cmdLineSilent;
        /// <summary>
        /// Set by 'nouser', or implied by 'silent'; suppresses the message boxes that test it, and
        /// during start-up an absent answer counts as OK.
        /// </summary>
        private bool g_cmdLineNoUser;
        /// <summary>
        /// True when any argument follows the program path; OnLoad then runs g_cmdLineAction
        /// instead of asking the user.
        /// </summary>
        private bool g_cmdLineMode;
        /// <summary>
        /// Action code from Parse_CmdLineParams, one of the cmd constants below; 0 means no action
        /// was parsed.
        /// </summary>
        private int g_cmdLineAction;

        // command list
        const int cmdFinsty = 1;
        /// <summary>
        /// Action codes set by Parse_CmdLineParams and dispatched by the switch in OnLoad; the
        /// switch tests them in this order.
        /// </summary>
        const int cmdFinger = 2;
        const int cmdStylus = 3;
        const int cmdWet = 4;
        const int cmdGlove = 5;
        const int cmdlatest = 6;
        const int cmdIDInfo = 7;

        // targeted profile and touch controller strings
        //
        private string g_targetDir = string.Format(@"C:\Program Files\Velviza Systems\Profiles");
        private string g_baseTargetExe = string.Format(@"MxtUpdater.exe");
        private string g_targetProfileArgs = string.Format(@"-wxv ");
        private string g_targetReset = string.Format(@"-reset");
        private string g_targetCalib = string.Format(@"-calib");
        private string g_targetDigiEnable = string.Format(@"-regw=T100[0] 0x81");
        private string g_targetDigiDisable = string.Format(@"-regw=T100[0] 0x80");
        private string g_targetVersionArgs = string.Format(@"-regr=T38[0x00] 0x26");

        // get matching Profile File Types
        private string g_fstDWBaseCfgFileName = string.Format(@"M2TP-FST-00.*.xcfg");
        /// <summary>
        /// Each pattern fixes the prefix, the type and the manufacturer number and leaves the rest
        /// to a wildcard; for each type CheckForProfiles keeps the last match in the GetFiles
        /// result.
        /// </summary>
        private string g_finDWBaseCfgFileName = string.Format(@"M2TP-FIN-00.*.xcfg");
        private string g_styDWBaseCfgFileName = string.Format(@"M2TP-STY-00.*.xcfg");
        private string g_wetDWBaseCfgFileName = string.Format(@"M2TP-WET-00.*.xcfg");
        private string g_gloveDWBaseCfgFileName = string.Format(@"M2TP-GLV-00.*.xcfg");

        private string g_fstFWaBaseCfgFileName = string.Format(@"M2TP-FST-01.*.xcfg");
        private string g_finFWaBaseCfgFileName = string.Format(@"M2TP-FIN-01.*.xcfg");
        private string g_styFWaBaseCfgFileName = string.Format(@"M2TP-STY-01.*.xcfg");
        private string g_wetFWaBaseCfgFileName = string.Format(@"M2TP-WET-01.*.xcfg");
        private string g_gloveFWaBaseCfgFileName = string.Format(@"M2TP-GLV-01.*.xcfg");

        private string g_fstFWbBaseCfgFileName = string.Format(@"M2TP-FST-02.*.xcfg");
        private string g_finFWbBaseCfgFileName = string.Format(@"M2TP-FIN-02.*.xcfg");
        private string g_styFWbBaseCfgFileName = string.Format(@"M2TP-STY-02.*.xcfg");
        private string g_wetFWbBaseCfgFileName = string.Format(@"M2TP-WET-02.*.xcfg");
        private string g_gloveFWbBaseCfgFileName = string.Format(@"M2TP-GLV-02.*.xcfg");

        /// <summary>
        /// M3TP sets for manufacturer types 4 to 7; they have the same layout as the M3TP names
        /// GetVersion builds from US-prefixed version text, so an exact string comparison can match
        /// them.
        /// </summary>
        private string g_fstUSMPMCPA2CfgFileName = string.Format(@"M3TP-FST-03.*.xcfg");
        private string g_finUSMPMCPA2CfgFileName = string.Format(@"M3TP-FIN-03.*.xcfg");
        private string g_styUSMPMCPA2CfgFileName = string.Format(@"M3TP-STY-03.*.xcfg");
        private string g_wetUSMPMCPA2CfgFileName = string.Format(@"M3TP-WET-03.*.xcfg");
        private string g_gloveUSMPMCPA2CfgFileName = string.Format(@"M3TP-GLV-03.*.xcfg");

        private string g_fstUSMPMAVB1CfgFileName = string.Format(@"M3TP-FST-04.*.xcfg");
        private string g_finUSMPMAVB1CfgFileName = string.Format(@"M3TP-FIN-04.*.xcfg");
        private string g_styUSMPMAVB1CfgFileName = string.Format(@"M3TP-STY-04.*.xcfg");
        private string g_wetUSMPMAVB1CfgFileName = string.Format(@"M3TP-WET-04.*.xcfg");
        private string g_gloveUSMPMAVB1CfgFileName = string.Format(@"M3TP-GLV-04.*.xcfg");

        private string g_fstUSMPMAVC1CfgFileName = string.Format(@"M3TP-FST-05.*.xcfg");
        private string g_finUSMPMAVC1CfgFileName = string.Format(@"M3TP-FIN-05.*.xcfg");
        private string g_styUSMPMAVC1CfgFileName = string.Format(@"M3TP-STY-05.*.xcfg");
        private string g_wetUSMPMAVC1CfgFileName = string.Format(@"M3TP-WET-05.*.xcfg");
        private string g_gloveUSMPMAVC1CfgFileName = string.Format(@"M3TP-GLV-05.*.xcfg");

        private string g_fstUSMPMAVG0CfgFileName = string.Format(@"M3TP-FST-06.*.xcfg");
        private string g_finUSMPMAVG0CfgFileName = string.Format(@"M3TP-FIN-06.*.xcfg");
        private string g_styUSMPMAVG0CfgFileName = string.Format(@"M3TP-STY-06.*.xcfg");
        private string g_wetUSMPMAVG0CfgFileName = string.Format(@"M3TP-WET-06.*.xcfg");
        private string g_gloveUSMPMAVG0CfgFileName = string.Format(@"M3TP-GLV-06.*.xcfg");

        // for general info parsing
        private string g_dw = string.Format(@"DW");
        /// <summary>
        /// Two-character prefixes that choose the decoding branch in GetVersion; text with any
        /// other prefix returns badManType.
        /// </summary>
        private string g_fw = string.Format(@"FW");
        private string g_us = string.Format(@"US");
        /// <summary>
        /// Marker inserted into the displayed profile name at pelneroVerOffset.
        /// </summary>
        private string g_v = string.Format(@"v");
        private string g_period = string.Format(@".");
        /// <summary>
        /// GetVersion compares character 20 of US-prefixed text with this to choose the short
        /// layout.
        /// </summary>
        private string g_m = string.Format(@"M");
        /// <summary>
        /// Extension appended to the 15-character slice to form the profile file name the device
        /// reports.
        /// </summary>
        private string g_xcfg = string.Format(@".xcfg");

        // for info string parsing by manType
        private string g_DW01812 = string.Format(@"DW01812");
        /// <summary>
        /// Seven-character codes that set g_manType in the FW branch of GetVersion; the DW branch
        /// uses g_DW01812 the same way.
        /// </summary>
        private string g_FW00532 = string.Format(@"FW00532");
        private string g_FW00844 = string.Format(@"FW00844");
        /// <summary>
        /// Long US codes, 21 characters each, compared with the first 21 characters of the version
        /// text.
        /// </summary>
        private string g_USMICROMCPA2 = string.Format(@"USMP-T070-080128MCP-A");
        private string g_USMICROMAVB1 = string.Format(@"USMP-T070-080128MAV-B");
        private string g_USMICROMAVC1 = string.Format(@"USMP-T070-080128MAV-C");
        /// <summary>
        /// Short US codes, 18 characters each, compared with the first 18 characters; only this
        /// list has the G0 entry, so usmpMavG0 can only come from the short layout.
        /// </summary>
        private string g_USMICROMCPShortA2 = string.Format(@"USMPT070080128MCPA");
        private string g_USMICROMAVShortB1 = string.Format(@"USMPT070080128MAVB");
        private string g_USMICROMAVShortC1 = string.Format(@"USMPT070080128MAVC");
        private string g_USMICROMAVShortG0 = string.Format(@"USMPT070080128MAVG");

        // get matching OS Type
        private string g_Mesa2 = string.Format(@"Mesa2");
        /// <summary>
        /// Values of the OSType registry entry; UpdateModeFromRegistry maps them to an accent
        /// colour, and OnLoad maps three of them to a logo.
        /// </summary>
        private string g_Mesa3 = string.Format(@"Mesa3");
        private string g_MFG = string.Format(@"MFG");
        private string g_Generic = string.Format(@"Generic");
        private string g_FC5000 = string.Format(@"FC-5000");
        private string g_SHC5000 = string.Format(@"SHC5000");
        private string g_FC6000 = string.Format(@"FC-6000");
        private string g_SHC6000 = string.Format(@"SHC6000");

        // get matching OS Image
        private string g_imagePathMesa2 = string.Format(@"/Assets/Mesa-Logo-White.png");
        /// <summary>
        /// Pack-relative image paths; OnLoad loads one only for g_FC5000, g_SHC5000 and g_Mesa2.
        /// </summary>
        private string g_imagePathFC5000 = string.Format(@"/Assets/FC-5000.png");
        private string g_imagePathSHC5000 = string.Format(@"/Assets/SHC5000.png");
        private string g_imagePathMesa3 = string.Format(@"/Assets/MS3-Logo-White.png");
        private string g_imagePathFC6000 = string.Format(@"/Assets/FC-6000.png");
        private string g_imagePathSHC6000 = string.Format(@"/Assets/SHC6000.png");

        // reset failed
        private string g_resetFailed = string.Format(@"Reset Touch Controller failed on app launch");

        // Project specific Config Object Names and Addresses
        //
        private bool g_bMoreToLoad = true;
        /// <summary>
        /// Header lines matched exactly, including the brackets and the instance number. The T68
        /// header sets the image base, the T100 header turns on clip handling and the T113 header
        /// ends parsing.
        /// </summary>
        private string g_SerialDataCmdT68 = string.Format(@"[SPT_SERIALDATACOMMAND_T68 INSTANCE 0]");
        /// <summary>
        /// parseXCFGFile compares only the T68, T100 and T113 header strings; any other line that
        /// starts with '[' after the T68 section is parsed as a section, whether or not it appears
        /// in this list.
        /// </summary>
        private string g_UserDataT38 = string.Format(@"[SPT_USERDATA_T38 INSTANCE 0]");
        private string g_DynamicConfigContainerT71 = string.Format(@"[SPT_DYNAMICCONFIGURATIONCONTAINER_T71 INSTANCE 0]");
        private string g_SelfCapTuneParamsT110_0 = string.Format(@"[SPT_SELFCAPTUNINGPARAMS_T110 INSTANCE 0]");
        private string g_SelfCapTuneParamsT110_1 = string.Format(@"[SPT_SELFCAPTUNINGPARAMS_T110 INSTANCE 1]");
        private string g_SelfCapTuneParamsT110_2 = string.Format(@"[SPT_SELFCAPTUNINGPARAMS_T110 INSTANCE 2]");
        private string g_SelfCapTuneParamsT110_3 = string.Format(@"[SPT_SELFCAPTUNINGPARAMS_T110 INSTANCE 3]");
        private string g_SelfCapTuneParamsT110_4 = string.Format(@"[SPT_SELFCAPTUNINGPARAMS_T110 INSTANCE 4]");
        private string g_SelfCapTuneParamsT110_5 = string.Format(@"[SPT_SELFCAPTUNINGPARAMS_T110 INSTANCE 5]");

        private string g_GenPowerCfgT7 = string.Format(@"[GEN_POWERCONFIG_T7 INSTANCE 0]");
        private string g_GenAcquisitionCfgT8 = string.Format(@"[GEN_ACQUISITIONCONFIG_T8 INSTANCE 0]");
        private string g_KeyArrayT15 = string.Format(@"[TOUCH_KEYARRAY_T15 INSTANCE 0]");
        private string g_CommCfgT18 = string.Format(@"[SPT_COMMSCONFIG_T18 INSTANCE 0]");
        private string g_GPIOT19 = string.Format(@"[SPT_GPIOPWM_T19 INSTANCE 0]");
        private string g_SelfTestT25 = string.Format(@"[SPT_SELFTEST_T25 INSTANCE 0]");
        private string g_GripSuppT40 = string.Format(@"[PROCI_GRIPSUPPRESSION_T40 INSTANCE 0]");
        private string g_TouchSuppT42 = string.Format(@"[PROCI_TOUCHSUPPRESSION_T42 INSTANCE 0]");
        private string g_UnknownT43 = string.Format(@"[Unknown__T43 INSTANCE 0]");
        private string g_CTECFGT46 = string.Format(@"[SPT_CTECONFIG_T46 INSTANCE 0]");
        private string g_FineStylusT47 = string.Format(@"[PROCI_STYLUS_T47 INSTANCE 0]");
        private string g_ShieldlessT56 = string.Format(@"[PROCI_SHIELDLESS_T56 INSTANCE 0]");

        private string g_TimerT61_0 = string.Format(@"[SPT_TIMER_T61 INSTANCE 0]");
        private string g_TimerT61_1 = string.Format(@"[SPT_TIMER_T61 INSTANCE 1]");
        private string g_TimerT61_2 = string.Format(@"[SPT_TIMER_T61 INSTANCE 2]");
        private string g_TimerT61_3 = string.Format(@"[SPT_TIMER_T61 INSTANCE 3]");
        private string g_TimerT61_4 = string.Format(@"[SPT_TIMER_T61 INSTANCE 4]");
        private string g_TimerT61_5 = string.Format(@"[SPT_TIMER_T61 INSTANCE 5]");
        private string g_LensBendT65_0 = string.Format(@"[PROCI_LENSBENDING_T65 INSTANCE 0]");
        private string g_LensBendT65_1 = string.Format(@"[PROCI_LENSBENDING_T65 INSTANCE 1]");
        private string g_LensBendT65_2 = string.Format(@"[PROCI_LENSBENDING_T65 INSTANCE 2]");
        private string g_DynamicCfgT70_0 = string.Format(@"[SPT_DYNAMICCONFIGURATIONCONTROLLER_T70 INSTANCE 0]");
        private string g_DynamicCfgT70_1 = string.Format(@"[SPT_DYNAMICCONFIGURATIONCONTROLLER_T70 INSTANCE 1]");
        private string g_DynamicCfgT70_2 = string.Format(@"[SPT_DYNAMICCONFIGURATIONCONTROLLER_T70 INSTANCE 2]");
        private string g_DynamicCfgT70_3 = string.Format(@"[SPT_DYNAMICCONFIGURATIONCONTROLLER_T70 INSTANCE 3]");
        private string g_DynamicCfgT70_4 = string.Format(@"[SPT_DYNAMICCONFIGURATIONCONTROLLER_T70 INSTANCE 4]");
        private string g_DynamicCfgT70_5 = string.Format(@"[SPT_DYNAMICCONFIGURATIONCONTROLLER_T70 INSTANCE 5]");
        private string g_DynamicCfgT70_6 = string.Format(@"[SPT_DYNAMICCONFIGURATIONCONTROLLER_T70 INSTANCE 6]");
        private string g_DynamicCfgT70_7 = string.Format(@"[SPT_DYNAMICCONFIGURATIONCONTROLLER_T70 INSTANCE 7]");
        private string g_DynamicCfgT70_8 = string.Format(@"[SPT_DYNAMICCONFIGURATIONCONTROLLER_T70 INSTANCE 8]");
        private string g_DynamicCfgT70_9 = string.Format(@"[SPT_DYNAMICCONFIGURATIONCONTROLLER_T70 INSTANCE 9]");
        private string g_DynamicCfgT70_10 = string.Format(@"[SPT_DYNAMICCONFIGURATIONCONTROLLER_T70 INSTANCE 10]");
        private string g_DynamicCfgT70_11 = string.Format(@"[SPT_DYNAMICCONFIGURATIONCONTROLLER_T70 INSTANCE 11]");
        private string g_DynamicCfgT70_12 = string.Format(@"[SPT_DYNAMICCONFIGURATIONCONTROLLER_T70 INSTANCE 12]");
        private string g_DynamicCfgT70_13 = string.Format(@"[SPT_DYNAMICCONFIGURATIONCONTROLLER_T70 INSTANCE 13]");
        private string g_DynamicCfgT70_14 = string.Format(@"[SPT_DYNAMICCONFIGURATIONCONTROLLER_T70 INSTANCE 14]");
        private string g_DynamicCfgT70_15 = string.Format(@"[SPT_DYNAMICCONFIGURATIONCONTROLLER_T70 INSTANCE 15]");
        private string g_DynamicCfgT70_16 = string.Format(@"[SPT_DYNAMICCONFIGURATIONCONTROLLER_T70 INSTANCE 16]");
        private string g_DynamicCfgT70_17 = string.Format(@"[SPT_DYNAMICCONFIGURATIONCONTROLLER_T70 INSTANCE 17]");
        private string g_DynamicCfgT70_18 = string.Format(@"[SPT_DYNAMICCONFIGURATIONCONTROLLER_T70 INSTANCE 18]");
        private string g_DynamicCfgT70_19 = string.Format(@"[SPT_DYNAMICCONFIGURATIONCONTROLLER_T70 INSTANCE 19]");

        private string g_NoiseSuppT72 = string.Format(@"[PROCG_NOISESUPPRESSION_T72 INSTANCE 0]");
        private string g_CTEScanT77 = string.Format(@"[SPT_CTESCANCONFIG_T77 INSTANCE 0]");
        private string g_GloveDetectT78 = string.Format(@"[PROCI_GLOVEDETECTION_T78 INSTANCE 0]");
        private string g_TchEventTrigT79_0 = string.Format(@"[SPT_TOUCHEVENTTRIGGER_T79 INSTANCE 0]");
        private string g_TchEventTrigT79_1 = string.Format(@"[SPT_TOUCHEVENTTRIGGER_T79 INSTANCE 1]");
        private string g_TchEventTrigT79_2 = string.Format(@"[SPT_TOUCHEVENTTRIGGER_T79 INSTANCE 2]");
        private string g_RetransCompT80 = string.Format(@"[PROCI_RETRANSMISSIONCOMPENSATION_T80 INSTANCE 0]");
        private string g_UnknownT92 = string.Format(@"[Unknown__T92 INSTANCE 0]");
        private string g_TouchSequenceT93 = string.Format(@"[PROCI_TOUCHSEQUENCELOGGER_T93 INSTANCE 0]");
        private string g_PTCConfigT95 = string.Format(@"[SPT_PTCCONFIG_T95 INSTANCE 0]");
        private string g_PTCTuneParamsT96 = string.Format(@"[SPT_PTCTUNINGPARAMS_T96 INSTANCE 0]");
        private string g_PTCKeysT97_0 = string.Format(@"[TOUCH_PTCKEYS_T97 INSTANCE 0]");
        private string g_PTCKeysT97_1 = string.Format(@"[TOUCH_PTCKEYS_T97 INSTANCE 1]");
        private string g_PTCKeysT97_2 = string.Format(@"[TOUCH_PTCKEYS_T97 INSTANCE 2]");
        private string g_PTCKeysT97_3 = string.Format(@"[TOUCH_PTCKEYS_T97 INSTANCE 3]");

        private string g_PTCNoiseSuppT98 = string.Format(@"[PROCG_PTCNOISESUPPRESSION_T98 INSTANCE 0]");
        private string g_MultiTouchT100 = string.Format(@"[TOUCH_MULTITOUCHSCREEN_T100 INSTANCE 0]");
        private string g_AuxTouchCfgT104 = string.Format(@"[SPT_AUXTOUCHCONFIG_T104 INSTANCE 0]");
        private string g_SelfCapNoiseT108 = string.Format(@"[PROCG_NOISESUPSELFCAP_T108 INSTANCE 0]");
        private string g_SelfCapGlobCfgT109 = string.Format(@"[SPT_SELFCAPGLOBALCONFIG_T109 INSTANCE 0]");
        private string g_SelfCapCfgT111_0 = string.Format(@"[SelfCapConfiguration_T111 INSTANCE 0]");
        private string g_SelfCapCfgT111_1 = string.Format(@"[SelfCapConfiguration_T111 INSTANCE 1]");
        private string g_SelfCapGripT112 = string.Format(@"[PROCI_SELFCAPGRIPSUPPRESSION_T112 INSTANCE 0]");
        private string g_SelfCapMeasCfgT113 = string.Format(@"[SPT_SELFCAPMEASURECONFIG_T113 INSTANCE 0]");

        /// <summary>
        /// Used by bringAppToForeground to raise another running instance's main window.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// The high bit 0x8000 of the result is set while the key is down at the time of the call.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int GetAsyncKeyState(int vKey);

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int nIndex);
        #region API

        // double window launch check vars
        private static int WM_SYSCOMMAND = 0x0112;
        private static int SC_RESTORE = 0xF120;

        // Used to kick the other instance
        //
        [DllImport("user32.dll")]
        internal static extern bool SendMessage(IntPtr hWnd, int msg, int wParam, int lParam);

        /// <summary>
        /// Used to synthesize an Alt press and release around SetForegroundWindow.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, uint dwFlags, IntPtr dwExtraInfo);

        // common defines and enumerations used through the critters
        //
        private const int SPI_GETFOREGROUNDLOCKTIMEOUT = 0x2000;
        private const int SPI_SETFOREGROUNDLOCKTIMEOUT = 0x2001;
        private const int SPIF_SENDWININICHANGE = 0x2;
        private const int SPIF_UPDATEINIFILE = 0x1;
        private const uint ASFW_ANY = 0xffffffff;
        /// <summary>
        /// Virtual-key code of the Alt key.
        /// </summary>
        private const int VK_MENU = 0x12;
        private const int KEYEVENTF_EXTENDEDKEY = 0x1;                // key, arrow, home, numpad enter
        /// <summary>
        /// ORed with KEYEVENTF_EXTENDEDKEY to send the matching Alt release.
        /// </summary>
        private const int KEYEVENTF_KEYUP = 0x0002;
        #endregion

        /// <summary>
        /// Exits at once if another instance is running, after raising it; otherwise it wires the
        /// click and Enter-key handlers, the embedded-assembly resolver, the device event handlers
        /// and the resize handler, and reads tablet mode and theme from the registry. All device
        /// work waits for OnLoad.
        /// </summary>
        public MainWindow()
        {
             // bringAppToForeground returns true only when more than one process with this name
             // exists, so a second launch hands focus to the first and ends before any UI is
             // built.
             if (bringAppToForeground())
             {
               Environment.Exit(0);
             }

            // Creates Button1 to Button5, HeaderText and Logo1; the handler wiring below needs
            // these controls to exist.
            InitializeComponent();

            // The main windows's constructor defines what should happen when 
            // its loaded, and when it gets the on click event. 

            this.Loaded += new RoutedEventHandler(OnLoad);
            Button1.Click += new RoutedEventHandler(OnButton1Click);
            Button2.Click += new RoutedEventHandler(OnButton2Click);
            Button3.Click += new RoutedEventHandler(OnButton3Click);
            Button4.Click += new RoutedEventHandler(OnButton4Click);
            Button5.Click += new RoutedEventHandler(OnButton5Click);
            Button1.KeyUp += new KeyEventHandler(OnButton1KeyUp);
            Button2.KeyUp += new KeyEventHandler(OnButton2KeyUp);
            Button3.KeyUp += new KeyEventHandler(OnButton3KeyUp);
            Button4.KeyUp += new KeyEventHandler(OnButton4KeyUp);
            Button5.KeyUp += new KeyEventHandler(OnButton5KeyUp);

            // When a referenced assembly can't be found, looks for an embedded resource named
            // 'AssemblyLoadingAndReflection.<simple name>.dll' and loads it from bytes; returning
            // null leaves the normal load failure in place.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                string resourceName = "AssemblyLoadingAndReflection." + new AssemblyName(args.Name).Name + ".dll";
                
                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName)) 
                {
                    if (stream == null)
                        return null;

                    // The whole resource is read into one array sized from the stream length, and
                    // Assembly.Load takes it from memory.
                    byte[] assemblyData = new byte[stream.Length];
                    stream.Read(assemblyData, 0, assemblyData.Length);
                    return Assembly.Load(assemblyData);
                }
            };

            // device removal
            rawHideDll.DeviceDetached += new EventHandler<EventArgs>(rawHideDll_DeviceDetached);

            // set up the events 
            rawHideDll.EnableI2CCompleted += new EventHandler<EnableI2CCompletedEventArgs>(rawHideDll_EnableI2CCompleted);
            // These permanent handlers only report DLL errors. The awaiting helpers add and remove
            // their own one-shot handlers on the same events, so both handlers run for each
            // completion.
            rawHideDll.EnableMessagesCompleted += new EventHandler<EnableMessagesCompletedEventArgs>(rawHideDll_EnableMessagesCompleted);
            rawHideDll.MessageReceived += new EventHandler<MessageReceivedEventArgs>(rawHideDll_MessageReceived);
            rawHideDll.ReadMemoryCompleted += new EventHandler<ReadMemoryCompletedEventArgs>(rawHideDll_ReadMemoryCompleted);
            rawHideDll.ScanForDeviceCompleted += new EventHandler<ScanForDeviceCompletedEventArgs>(rawHideDll_ScanForDeviceCompleted);
            rawHideDll.ScanForI2CAddressCompleted += new EventHandler<ScanForI2CAddressCompletedEventArgs>(rawHideDll_ScanForI2CAddressCompleted);
            rawHideDll.WritePacketCompleted += new EventHandler<WritePacketCompletedEventArgs>(rawHideDll_WritePacketCompleted);
            rawHideDll.WriteMemoryCompleted += new EventHandler<WriteMemoryCompletedEventArgs>(rawHideDll_WriteMemoryCompleted);
            rawHideDll.WriteResetCompleted += new EventHandler<WriteResetCompletedEventArgs>(rawHideDll_WriteResetCompleted);

            // handle resizes

            SizeChanged += windowSizeChanged;

            // check tablet mode enabled in windows shell registry.
            UpdateModeFromRegistry();
        }

        /// <summary>
        /// Single library instance shared by all device calls. As a field initializer it is created
        /// before the constructor body runs, so the event wiring above can use it.
        /// </summary>
        Atmel.Hid.IRawHideDll rawHideDll = new Atmel.Hid.RawHideDll();


        /// <summary>
        /// Runs start-up in a fixed order: buffers and texts, command-line parsing, UI defaults,
        /// device scan, object table read, version decode, profile file lookup and highlighting,
        /// then either the command-line action or an offer to update. Each step uses fields set by
        /// the one before, and a failure in any of these steps closes the window, after a message
        /// box that nouser suppresses.
        /// </summary>
        private async void OnLoad(object sender, RoutedEventArgs e)
        {
            // generic stuf that needs doing before anything else (ideally)
            //
            g_profileUpdateBuff = new byte[0x1000];
            g_T6Data = new byte[8];
            g_T38Data = new byte[t38Size];
            // Placeholder; GetProfileFile replaces this array with the lines of the chosen file.
            g_profileContents = new string[3000];
            g_msgBuffer = new byte[6];
            g_T6MsgStatus = new byte[t38Size];
            IntPtr pImmersiveUserColorSetName = Marshal.StringToHGlobalUni(ImmersiveColors.ImmersiveStartSelectionBackground.ToString());
            Marshal.FreeHGlobal(pImmersiveUserColorSetName);

            g_noTouchCtrl = Properties.Resources.StringNoTouchCtrl;
            g_targetExeMissing = Properties.Resources.StringTargetExeMissing;
            g_profileUpdateFailed = Properties.Resources.StringProfileUpdateFailed;
            g_profileUpdateToQuickFail = Properties.Resources.StringProfileUpdateToQuickFail;
            g_profileUpdateTimeOutFail = Properties.Resources.StringProfileUpdateTimeOutFail;
            g_profileFinStyUpdating = Properties.Resources.StringProfileFinStyUpdating;
            g_profileFingerUpdating = Properties.Resources.StringProfileFingerUpdating;
            g_profileStylusUpdating = Properties.Resources.StringProfileStylusUpdating;
            g_profileWetUpdating = Properties.Resources.StringProfileWetUpdating;
            g_profileWetBluntStylus = Properties.Resources.StringProfileWetBluntStylus;
            g_profileGloveUpdating = Properties.Resources.StringProfileGloveUpdating;
            g_profileGloveBluntStylus = Properties.Resources.StringProfileGloveBluntStylus;
            g_versionGetFailed = Properties.Resources.StringVersionGetFailed;
            g_noProfileVersion = Properties.Resources.StringNoProfileVersion;
            g_invalidProfileType = Properties.Resources.StringInvalidProfileType;
            g_failedToFindProfiles = Properties.Resources.StringFailedToFindProfiles;
            g_profileVerMismatch = Properties.Resources.StringProfileVerMismatch;
            g_profileNoPreviousVer = Properties.Resources.StringProfileNoPreviousVer;
            g_enableFailed = Properties.Resources.StringEnableFailed;
            g_disableFailed = Properties.Resources.StringDisableFailed;
            g_progTimeout = Properties.Resources.StringProgTimeout;
            g_progToShort = Properties.Resources.StringProgToShort;
            g_msgCaption = Properties.Resources.StringMsgCaption;
            g_badManType = Properties.Resources.StringBadManufacturerType;
            g_errorFromDll = Properties.Resources.StringDllFailure;

            // get commandline args and set appropriate state flags
            g_cmdLineArgs = Environment.GetCommandLineArgs();
            // More than one entry means keywords follow the program path; Parse_CmdLineParams must
            // then find an action keyword, or start-up stops here.
            if (1 < g_cmdLineArgs.Length)
            {
                g_cmdLineMode = true;
                if(!Parse_CmdLineParams())
                {
                   if(!g_cmdLineNoUser)
                       MessageBox.Show("Command Line Parameter Problems!", g_msgCaption, MessageBoxButton.OK);

                   this.Close();
                   return;
                }
            }
            else
            {
                g_cmdLineMode = false;
            }

            // In silent mode no button, header or logo is changed here or later, but the device
            // steps below still run.
            if (!g_cmdLineSilent)
            {
                //
                // Init the form stuffs - first the buttons?
                //
                Button1.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
                Button2.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
                Button3.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
                Button4.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
                Button5.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
                // g_accentColor is already set, because the constructor ran UpdateModeFromRegistry
                // before OnLoad.
                HeaderText.Foreground = new SolidColorBrush(g_accentColor);

                // select image to match product type
                Uri imagePath = null;
                // Only three OS types get a logo; for any other value, including g_Generic, Logo1
                // keeps whatever the XAML gives it.
                if (string.Equals(g_osType, g_FC5000))
                {
                    imagePath = new Uri(g_imagePathFC5000, UriKind.RelativeOrAbsolute);
                }
                else if (string.Equals(g_osType, g_SHC5000))
                {
                    imagePath = new Uri(g_imagePathSHC5000, UriKind.RelativeOrAbsolute);
                }
                else if (string.Equals(g_osType, g_Mesa2))
                {
                    imagePath = new Uri(g_imagePathMesa2, UriKind.RelativeOrAbsolute);
                }

                if (imagePath != null)
                {
                    var logoImage = new BitmapImage();
                    logoImage.BeginInit();
                    logoImage.UriSource = imagePath;
                    logoImage.EndInit();
                    Logo1.Source = logoImage;
                    Logo1.UpdateLayout();
                }
            }

            // support reattaching usb and startup...
            bool success = await findTouchCtrl();
            if (!success)
            {
                if (!g_cmdLineNoUser)
                {
                    MessageBox.Show(g_noTouchCtrl, g_msgCaption, MessageBoxButton.OK);
                }
            }
            else
            {
                // Must run before GetVersion, which reads at g_T38Address, and before any command,
                // which uses the T6 and T5 fields this call fills in.
                success = await readMxtObjectList();

                // Starts as processFail, so a failed object-table read ends in the same
                // version-failure path as a failed version read.
                int result = processFail;

                // determines final widget colors
                bool verMismatch = false;
                bool noPreviousVer = false;

                // Get Version
                if (success)
                {
                    // Sets g_manType, g_profileType, g_pelneroVerStr and g_pelneroProfileFileName,
                    // which the profile lookup and highlighting below depend on.
                    result = await GetVersion();
                }
                if (result == processSuccess)
                {
                    // Uses g_manType from GetVersion to choose the file patterns; with g_manType
                    // still 0 it returns missingProfileFiles and the app closes.
                    result = CheckForProfiles();
                    if (result == missingProfileFiles)
                    {
                        if (!g_cmdLineNoUser)
                        {
                            MessageBox.Show(g_failedToFindProfiles, g_msgCaption, MessageBoxButton.OK);
                        }

                        // kick the entire app down - no joy !
                        this.Close();
                        return;
                    }
                    else
                    {
                        // show version info
                        HeaderText.Text = g_pelneroVerStr;
                        // highlight current configuration - diff checkbox colors if needed
                        //
                        if (string.Equals(g_profileType, "FST"))
                        {
                            // An exact match means the controller already carries the newest file
                            // of its type; any difference in the name is treated as a mismatch and
                            // the button turns the mismatch colour.
                            if (string.Equals(g_pelneroProfileFileName, g_fstConfigFileName))
                            {
                                if (!g_cmdLineSilent)
                                {
                                    Button1.Background = new SolidColorBrush(g_accentColor);
                                    Button1.Focus();
                                }
                            }
                            else
                            {
                                verMismatch = true;
                                if (!g_cmdLineSilent)
                                {
                                    Button1.Background = new SolidColorBrush(g_verMismatchColor);
                                    HeaderText.Foreground = new SolidColorBrush(g_verMismatchColor);
                                    Button1.Focus();
                                }
                            }
                        }
                        else if (string.Equals(g_profileType, "FIN"))
                        {
                            if (string.Equals(g_pelneroProfileFileName, g_finConfigFileName))
                            {
                                if (!g_cmdLineSilent)
                                {
                                    Button2.Background = new SolidColorBrush(g_accentColor);
                                    Button2.Focus();
                                }
                            }
                            else
                            {
                                verMismatch = true;
                                if (!g_cmdLineSilent)
                                {
                                    Button2.Background = new SolidColorBrush(g_verMismatchColor);
                                    HeaderText.Foreground = new SolidColorBrush(g_verMismatchColor);
                                    Button2.Focus();
                                }
                            }
                        }
                        else if (string.Equals(g_profileType, "STY"))
                        {
                            if (string.Equals(g_pelneroProfileFileName, g_styConfigFileName))
                            {
                                if (!g_cmdLineSilent)
                                {
                                    Button3.Background = new SolidColorBrush(g_accentColor);
                                    Button3.Focus();
                                }
                            }
                            else
                            {
                                verMismatch = true;
                                if (!g_cmdLineSilent)
                                {
                                    Button3.Background = new SolidColorBrush(g_verMismatchColor);
                                    HeaderText.Foreground = new SolidColorBrush(g_verMismatchColor);
                                    Button3.Focus();
                                }
                            }
                        }
                        else if (string.Equals(g_profileType, "WET"))
                        {
                            if (string.Equals(g_pelneroProfileFileName, g_wetConfigFileName))
                            {
                                if (!g_cmdLineSilent)
                                {
                                    Button4.Background = new SolidColorBrush(g_accentColor);
                                    Button4.Focus();
                                }
                            }
                            else
                            {
                                verMismatch = true;
                                if (!g_cmdLineSilent)
                                {
                                    Button4.Background = new SolidColorBrush(g_verMismatchColor);
                                    HeaderText.Foreground = new SolidColorBrush(g_verMismatchColor);
                                    Button4.Focus();
                                }
                            }
                        }
                        else if (string.Equals(g_profileType, "GLV"))
                        {
                            if (string.Equals(g_pelneroProfileFileName, g_gloveConfigFileName))
                            {
                                if (!g_cmdLineSilent)
                                {
                                    Button5.Background = new SolidColorBrush(g_accentColor);
                                    Button5.Focus();
                                }
                            }
                            else
                            {
                                verMismatch = true;
                                if (!g_cmdLineSilent)
                                {
                                    Button5.Background = new SolidColorBrush(g_verMismatchColor);
                                    HeaderText.Foreground = new SolidColorBrush(g_verMismatchColor);
                                    Button5.Focus();
                                }
                            }
                        }
                        else
                        {
                            // no previous version highlight it all!
                            if (!g_cmdLineSilent)
                            {
                                // The device's type is none of the five, so FST is chosen; an OK
                                // answer below installs the finger-and-stylus profile.
                                Button1.Focus();
                                HeaderText.Text = g_noProfileVersion;
                                Button1.Background = new SolidColorBrush(g_verMismatchColor);
                                HeaderText.Foreground = new SolidColorBrush(g_verMismatchColor);
                            }
                            verMismatch = true;
                            noPreviousVer = true;
                            g_profileType = "FST";
                        }
                    }

                }
                else if (result == missingVersion)
                {
                    if (!g_cmdLineNoUser)
                    {
                        MessageBox.Show(g_noProfileVersion, g_msgCaption, MessageBoxButton.OK);
                    }

                    // kick the entire app down
                    this.Close();
                    return;
                }
                else if (result == processFail)
                {
                    if (!g_cmdLineNoUser)
                    {
                        MessageBox.Show(g_versionGetFailed, g_msgCaption, MessageBoxButton.OK);
                    }

                    // kick the entire app down
                    this.Close();
                    return;
                }
                else if (result == badManType)
                {
                    if (!g_cmdLineNoUser)
                    {
                        MessageBox.Show(g_badManType, g_msgCaption, MessageBoxButton.OK);
                    }

                    // kick the entire app down
                    this.Close();
                    return;
                }

                // bring the app in focus and take it to tass
                //
                if(!g_cmdLineSilent)
                {
                   this.Topmost = true;

                   //cancel topmost
                   this.Topmost = false;

                   // The return value is ignored here; when this is the only instance the call
                   // raises this window itself.
                   bringAppToForeground();
                }

                // If command line mode do the action then restore
                if (g_cmdLineMode)
                {
                    // 0 means Parse_CmdLineParams found no action, but that case already ended
                    // start-up, so in practice an action is set here.
                    if (g_cmdLineAction > 0)
                    {
                        switch (g_cmdLineAction)
                        {
                            case cmdFinsty:
                            // Finger and Stylus mode
                            if (!string.Equals(g_pelneroProfileFileName, g_fstConfigFileName))
                            {
                                await UpdateFingerStylusProfile();
                                g_pelneroProfileFileName = g_fstConfigFileName;
                            }
                            break;

                            case cmdFinger:
                            // Finger only mode
                            if (!string.Equals(g_pelneroProfileFileName, g_finConfigFileName))
                            {
                                await UpdateFingerProfile();
                                g_pelneroProfileFileName = g_finConfigFileName;
                            }
                            break;

                            case cmdStylus:
                            // Stylus only mode
                            if (!string.Equals(g_pelneroProfileFileName, g_styConfigFileName))
                            {
                                await UpdateStylusProfile();
                                g_pelneroProfileFileName = g_styConfigFileName;
                            }
                            break;

                            case cmdWet:
                            // Wet mode
                            if (!string.Equals(g_pelneroProfileFileName, g_wetConfigFileName))
                            {
                                await UpdateWetProfile();
                                g_pelneroProfileFileName = g_wetConfigFileName;
                            }
                            break;

                            case cmdGlove:
                            // Glove mode
                            if (!string.Equals(g_pelneroProfileFileName, g_gloveConfigFileName))
                            {
                                await UpdateGloveProfile();
                                g_pelneroProfileFileName = g_gloveConfigFileName;
                            }
                            break;

                            // Uses the device's own profile type and installs the newest file of
                            // that type if its name differs.
                            case cmdlatest:
                            // use latest profile in TP folder for profile type
                            await OnCmdLatest(sender, e);
                            break;

                            // Writes the type and version numbers to the registry, then queues its
                            // own close.
                            case cmdIDInfo:
                            // write profile, version and id info to the registry
                            await OnCmdIDInfo(sender, e);
                            break;

                            default:
                            // Nothing for default
                            break;
                        }

                        // Stays open when 'open' (or no state keyword) was given without 'silent'.
                        // 'close' or 'silent' queues CloseAppCmdLineMode on the dispatcher, so the
                        // close runs after the current work.
                        if (g_cmdLineAppState && !g_cmdLineSilent)
                        {
                            // stay open on the desktop
                            return;
                        }
                        else if ((g_cmdLineMode && !g_cmdLineAppState) | g_cmdLineSilent)
                        {

                            // UpdateProfile may already have queued a close for the 'close' case;
                            // this queues the close for the silent case too.
                            await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                CloseAppCmdLineMode();
                            }));
                        }
                        else
                        {
                            return;
                        }

                    }
                }
                else if (!g_cmdLineMode) 
                {
                   // otherwise Pop an Ask 4 response

                   MessageBoxResult dlgAnswer = MessageBoxResult.OK;
                    // Only a mismatch prompts the user; when the names match, the window just
                    // waits for a button press.
                    if (verMismatch)
                    {
                        if (noPreviousVer)
                        {
                            if (!g_cmdLineNoUser)
                            {
                                // The no-previous-version box offers only OK, so the FST update
                                // always follows it; the mismatch box offers Cancel, which leaves
                                // the device untouched.
                                dlgAnswer = MessageBox.Show(g_profileNoPreviousVer, g_msgCaption, MessageBoxButton.OK);
                            }
                        }
                        else
                        {
                            if(!g_cmdLineNoUser)
                              dlgAnswer = MessageBox.Show(g_profileVerMismatch, g_msgCaption, MessageBoxButton.OKCancel);
                        }

                        // OK calls the button handler for the device's type. Those handlers are
                        // async void, so the update starts without OnLoad waiting for it to
                        // finish.
                        if (dlgAnswer == MessageBoxResult.OK)
                        {
                            // Default dlg answer is OK so start profile process
                            if (string.Equals(g_profileType, "FST"))
                            {
                                OnButton1Click(sender, e);
                            }
                            else if (string.Equals(g_profileType, "FIN"))
                            {
                                OnButton2Click(sender, e);
                            }
                            else if (string.Equals(g_profileType, "STY"))
                            {
                                OnButton3Click(sender, e);
                            }
                            else if (string.Equals(g_profileType, "WET"))
                            {
                                OnButton4Click(sender, e);
                            }
                            else if (string.Equals(g_profileType, "GLV"))
                            {
                                OnButton5Click(sender, e);
                            }
                        }//dlg answer Ok / Cancel
                    }//mismatch
                }// cmd line or not
                // Skips the Close below, which is reached only when no touch controller was found.
                return;

            }// find toch ctrl  if/else

            // kick the entire app down , no joy with no Touch Ctrl!
            this.Close();
        }




        /// <summary>
        /// Fills the five g_*ConfigFileName fields from g_targetDir using the pattern set for
        /// g_manType, and reports missingProfileFiles unless all five are set. Within each type,
        /// the last name in the GetFiles array wins, so with two matching files the choice depends
        /// on the order GetFiles returns. For an unknown g_manType no branch runs and the check
        /// fails.
        /// </summary>
        private int CheckForProfiles()
        {
            //  Get all XCFG Profile file types
            //
            DirectoryInfo dirInfo = new DirectoryInfo(g_targetDir);

            if (g_manType == dawarOrig)
            {
                FileInfo[] fst_files = dirInfo.GetFiles(g_fstDWBaseCfgFileName);
                foreach (FileInfo file in fst_files)
                {
                    g_fstConfigFileName = file.Name;
                }

                FileInfo[] fin_files = dirInfo.GetFiles(g_finDWBaseCfgFileName);
                foreach (FileInfo file in fin_files)
                {
                    g_finConfigFileName = file.Name;
                }

                FileInfo[] sty_files = dirInfo.GetFiles(g_styDWBaseCfgFileName);
                foreach (FileInfo file in sty_files)
                {
                    g_styConfigFileName = file.Name;
                }

                FileInfo[] wet_files = dirInfo.GetFiles(g_wetDWBaseCfgFileName);
                foreach (FileInfo file in wet_files)
                {
                    g_wetConfigFileName = file.Name;
                }

                FileInfo[] glv_files = dirInfo.GetFiles(g_gloveDWBaseCfgFileName);
                foreach (FileInfo file in glv_files)
                {
                    g_gloveConfigFileName = file.Name;
                }
            }
            else if (g_manType == dawarManA)
            {
                FileInfo[] fst_files = dirInfo.GetFiles(g_fstFWaBaseCfgFileName);
                foreach (FileInfo file in fst_files)
                {
                    g_fstConfigFileName = file.Name;
                }

                FileInfo[] fin_files = dirInfo.GetFiles(g_finFWaBaseCfgFileName);
                foreach (FileInfo file in fin_files)
                {
                    g_finConfigFileName = file.Name;
                }

                FileInfo[] sty_files = dirInfo.GetFiles(g_styFWaBaseCfgFileName);
                foreach (FileInfo file in sty_files)
                {
                    g_styConfigFileName = file.Name;
                }

                FileInfo[] wet_files = dirInfo.GetFiles(g_wetFWaBaseCfgFileName);
                foreach (FileInfo file in wet_files)
                {
                    g_wetConfigFileName = file.Name;
                }

                FileInfo[] glv_files = dirInfo.GetFiles(g_gloveFWaBaseCfgFileName);
                foreach (FileInfo file in glv_files)
                {
                    g_gloveConfigFileName = file.Name;
                }
            }
            else if (g_manType == dawarManB)
            {
                FileInfo[] fst_files = dirInfo.GetFiles(g_fstFWbBaseCfgFileName);
                foreach (FileInfo file in fst_files)
                {
                    g_fstConfigFileName = file.Name;
                }

                FileInfo[] fin_files = dirInfo.GetFiles(g_finFWbBaseCfgFileName);
                foreach (FileInfo file in fin_files)
                {
                    g_finConfigFileName = file.Name;
                }

                FileInfo[] sty_files = dirInfo.GetFiles(g_styFWbBaseCfgFileName);
                foreach (FileInfo file in sty_files)
                {
                    g_styConfigFileName = file.Name;
                }

                FileInfo[] wet_files = dirInfo.GetFiles(g_wetFWbBaseCfgFileName);
                foreach (FileInfo file in wet_files)
                {
                    g_wetConfigFileName = file.Name;
                }

                FileInfo[] glv_files = dirInfo.GetFiles(g_gloveFWbBaseCfgFileName);
                foreach (FileInfo file in glv_files)
                {
                    g_gloveConfigFileName = file.Name;
                }
            }
            else if (g_manType == usmpMcpA2)
            {
                FileInfo[] fst_files = dirInfo.GetFiles(g_fstUSMPMCPA2CfgFileName);
                foreach (FileInfo file in fst_files)
                {
                    g_fstConfigFileName = file.Name;
                }

                FileInfo[] fin_files = dirInfo.GetFiles(g_finUSMPMCPA2CfgFileName);
                foreach (FileInfo file in fin_files)
                {
                    g_finConfigFileName = file.Name;
                }

                FileInfo[] sty_files = dirInfo.GetFiles(g_styUSMPMCPA2CfgFileName);
                foreach (FileInfo file in sty_files)
                {
                    g_styConfigFileName = file.Name;
                }

                FileInfo[] wet_files = dirInfo.GetFiles(g_wetUSMPMCPA2CfgFileName);
                foreach (FileInfo file in wet_files)
                {
                    g_wetConfigFileName = file.Name;
                }

                FileInfo[] glv_files = dirInfo.GetFiles(g_gloveUSMPMCPA2CfgFileName);
                foreach (FileInfo file in glv_files)
                {
                    g_gloveConfigFileName = file.Name;
                }
            }
            else if (g_manType == usmpMavB1)
            {
                FileInfo[] fst_files = dirInfo.GetFiles(g_fstUSMPMAVB1CfgFileName);
                foreach (FileInfo file in fst_files)
                {
                    g_fstConfigFileName = file.Name;
                }

                FileInfo[] fin_files = dirInfo.GetFiles(g_finUSMPMAVB1CfgFileName);
                foreach (FileInfo file in fin_files)
                {
                    g_finConfigFileName = file.Name;
                }

                FileInfo[] sty_files = dirInfo.GetFiles(g_styUSMPMAVB1CfgFileName);
                foreach (FileInfo file in sty_files)
                {
                    g_styConfigFileName = file.Name;
                }

                FileInfo[] wet_files = dirInfo.GetFiles(g_wetUSMPMAVB1CfgFileName);
                foreach (FileInfo file in wet_files)
                {
                    g_wetConfigFileName = file.Name;
                }

                FileInfo[] glv_files = dirInfo.GetFiles(g_gloveUSMPMAVB1CfgFileName);
                foreach (FileInfo file in glv_files)
                {
                    g_gloveConfigFileName = file.Name;
                }
            }
            else if (g_manType == usmpMavC1)
            {
                FileInfo[] fst_files = dirInfo.GetFiles(g_fstUSMPMAVC1CfgFileName);
                foreach (FileInfo file in fst_files)
                {
                    g_fstConfigFileName = file.Name;
                }

                FileInfo[] fin_files = dirInfo.GetFiles(g_finUSMPMAVC1CfgFileName);
                foreach (FileInfo file in fin_files)
                {
                    g_finConfigFileName = file.Name;
                }

                FileInfo[] sty_files = dirInfo.GetFiles(g_styUSMPMAVC1CfgFileName);
                foreach (FileInfo file in sty_files)
                {
                    g_styConfigFileName = file.Name;
                }

                FileInfo[] wet_files = dirInfo.GetFiles(g_wetUSMPMAVC1CfgFileName);
                foreach (FileInfo file in wet_files)
                {
                    g_wetConfigFileName = file.Name;
                }

                FileInfo[] glv_files = dirInfo.GetFiles(g_gloveUSMPMAVC1CfgFileName);
                foreach (FileInfo file in glv_files)
                {
                    g_gloveConfigFileName = file.Name;
                }
            }
            else if (g_manType == usmpMavG0)
            {
                FileInfo[] fst_files = dirInfo.GetFiles(g_fstUSMPMAVG0CfgFileName);
                foreach (FileInfo file in fst_files)
                {
                    g_fstConfigFileName = file.Name;
                }

                FileInfo[] fin_files = dirInfo.GetFiles(g_finUSMPMAVG0CfgFileName);
                foreach (FileInfo file in fin_files)
                {
                    g_finConfigFileName = file.Name;
                }

                FileInfo[] sty_files = dirInfo.GetFiles(g_styUSMPMAVG0CfgFileName);
                foreach (FileInfo file in sty_files)
                {
                    g_styConfigFileName = file.Name;
                }

                FileInfo[] wet_files = dirInfo.GetFiles(g_wetUSMPMAVG0CfgFileName);
                foreach (FileInfo file in wet_files)
                {
                    g_wetConfigFileName = file.Name;
                }

                FileInfo[] glv_files = dirInfo.GetFiles(g_gloveUSMPMAVG0CfgFileName);
                foreach (FileInfo file in glv_files)
                {
                    g_gloveConfigFileName = file.Name;
                }
            }

            // A field is null only when its pattern matched nothing, because the fields start null
            // and OnLoad calls this method once.
            if(g_fstConfigFileName == null  || g_finConfigFileName == null || 
               g_styConfigFileName == null  || g_wetConfigFileName == null || g_gloveConfigFileName == null)
            {
                return missingProfileFiles;
            }

            return processSuccess;
        }

        /// <summary>
        /// Scans the whole argument array once per keyword, so the position of a keyword does not
        /// matter, and matching is exact and case-sensitive. Fixed precedence settles conflicts:
        /// 'silent' over 'nouser', 'close' over 'open', and for actions finsty, finger, stylus,
        /// wet, glove, latest, idinfo in that order. For example, 'wet finger close' gives
        /// cmdFinger and the window closes afterwards.
        /// </summary>
        private bool Parse_CmdLineParams()
        {
            int ai;
            int arcount;
            bool bActSetFlag;
            bool bAppStateFlag;
            bool bQuietFlag;

            ai = 0;
            arcount = 0;
            bActSetFlag = false;
            bAppStateFlag = false;
            bQuietFlag = false;

           // Includes the program path at index 0, so arcount is at least 1 and the test at the
           // end reduces to whether an action was found.
           arcount = g_cmdLineArgs.Length;

           // quietMode is priority
          for(ai=0; ai < arcount; ai++)
          {
            // 'silent' implies 'nouser', so silent runs also suppress every message box that tests
            // g_cmdLineNoUser.
            if(string.Equals(g_cmdLineArgs[ai], "silent"))
            {
                g_cmdLineSilent = true;
                g_cmdLineNoUser = true;
                bQuietFlag = true;
                break;
            }
          }

          for(ai=0; ai < arcount; ai++)
          {
            // Skips the 'nouser' search once 'silent' has set both flags.
            if(true == bQuietFlag)
                break;

            if(string.Equals(g_cmdLineArgs[ai], "nouser"))
            {
                g_cmdLineNoUser = true;
                bQuietFlag = true;
                break;
            }
          }

            for (ai = 0; ai < arcount; ai++)
            {
                // A 'close' anywhere sets bAppStateFlag, which also makes the 'open' loop below
                // stop at its first step.
                if(bAppStateFlag == true)
                    break;

                if (string.Equals(g_cmdLineArgs[ai], "close"))
                {
                    // assume to op and fg until close arg 
                    g_cmdLineAppState = false;
                    bAppStateFlag = true;
                    break;
                }
            }

            for (ai = 0; ai < arcount; ai++)
            {
                if (bAppStateFlag == true)
                    break;

                if (string.Equals(g_cmdLineArgs[ai], "open"))
                {
                    // appstate tells cmdMode to kick out unless specified to stay open on the desktop
                    g_cmdLineAppState = true;
                    bAppStateFlag = true;
                    break;
                }
            }

            //
            // Get profile type and errect post call chain in onload
            //
            for (ai = 0; ai < arcount; ai++)
            {
                // Each action loop exits at once after an earlier loop has set an action, which
                // gives the fixed precedence order.
                if (bActSetFlag == true)
                    break;

                /* Check for finsty */
                if (string.Equals(g_cmdLineArgs[ai],"finsty"))
                {
                    // Finger and Stylus Command
                    g_cmdLineAction = cmdFinsty;
                    bActSetFlag = true;
                    break;
                }
            }

            for (ai = 0; ai < arcount; ai++)
            {
                if (bActSetFlag == true)
                    break;

                //Check for finger
                if (string.Equals(g_cmdLineArgs[ai], "finger"))
                {
                    // Finger Only Command
                    g_cmdLineAction = cmdFinger;
                    bActSetFlag = true;
                    break;
                }
            }

            for (ai = 0; ai < arcount; ai++)
            {
                if (bActSetFlag == true)
                    break;

                //Check for stylus
                if (string.Equals(g_cmdLineArgs[ai], "stylus"))
                {
                    // Stylus only command
                    g_cmdLineAction = cmdStylus;
                    bActSetFlag = true;
                    break;
                }
            }

            for (ai = 0; ai < arcount; ai++)
            {
                if (bActSetFlag == true)
                    break;

                //Check for  wet
                if (string.Equals(g_cmdLineArgs[ai], "wet"))
                {
                    // Wet Command
                    g_cmdLineAction = cmdWet;
                    bActSetFlag = true;
                    break;
                }
            }

            for (ai = 0; ai < arcount; ai++)
            {
                if (bActSetFlag == true)
                    break;

                //Check for glove
                if (string.Equals(g_cmdLineArgs[ai], "glove"))
                {
                    // Glove Only Command
                    g_cmdLineAction = cmdGlove;
                    bActSetFlag = true;
                    break;
                }
            }

            for (ai = 0; ai < arcount; ai++)
            {
                if (bActSetFlag == true)
                    break;

                //Check for latest version from profiles folder for given ManType
                if (string.Equals(g_cmdLineArgs[ai], "latest"))
                {
                    // Auto latest version command
                    g_cmdLineAction = cmdlatest;
                    bActSetFlag = true;
                    break;
                }
            }

            for (ai = 0; ai < arcount; ai++)
            {
                if (bActSetFlag == true)
                    break;

                //Check for idinfo
                if (string.Equals(g_cmdLineArgs[ai], "idinfo"))
                {
                    // Profile, Version and ID Info Command
                    g_cmdLineAction = cmdIDInfo;
                    bActSetFlag = true;
                    break;
                }
            }

            // With neither 'open' nor 'close' present, the window stays open after the action.
            if (false == bAppStateFlag)
                g_cmdLineAppState = true;


            // spit out if params invalid
            if ((arcount > 0) && (bActSetFlag == false))
            {
                return false;
            }

            return true;
        }

      /// <summary>
      /// Looks up processes named 'Touchscreen Profiles', picks one other than the current process
      /// when there is one, raises and restores its main window, and returns true when more than
      /// one such process exists. The constructor calls it to decide whether this launch should
      /// exit; OnLoad calls it only to raise its own window.
      /// </summary>
      private bool bringAppToForeground()
      {
        if(Process.GetProcessesByName("Touchscreen Profiles").Any())
        {
           // OrderBy sorts false before true, so processes whose Id differs from the current one
           // come first; First() then returns another instance if one exists, or this process when
           // it runs alone.
           Process ourProcess = Process.GetProcessesByName("Touchscreen Profiles").OrderBy(p => p.Id == Process.GetCurrentProcess().Id).First();
           if (ourProcess != null)
           {
                uint ext = 0;
                bool pressAlt = false;
                IntPtr hWnd = ourProcess.MainWindowHandle;
                
                // pull it up
                if ((GetAsyncKeyState(VK_MENU) & 0x8000) == 0)
                {
                    // Alt is pressed only if it is not already held, and pressAlt remembers that,
                    // so only the synthetic press is released after SetForegroundWindow and the
                    // keyboard is left as it was found.
                    pressAlt = true;
                    keybd_event(VK_MENU, 0, KEYEVENTF_EXTENDEDKEY, (IntPtr)ext);
                }

                SetForegroundWindow(hWnd);

                if (pressAlt == true)
                {
                    keybd_event(VK_MENU, 0, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP, (IntPtr)ext);
                }

                // Restores the window if it is minimized; SetForegroundWindow alone does not
                // change a minimized window's state.
                SendMessage(hWnd, MainWindow.WM_SYSCOMMAND, MainWindow.SC_RESTORE, 0);

                // expect N windows process frmo the same touch executable name, if greater than 1 START is pressed again rather than another
                // explorer instance       
                if(1 < Process.GetProcessesByName("Touchscreen Profiles").Count())
                    return true;
           }

        }
           return false;
      }

        /// <summary>
        /// Reads two registry values in separate try blocks, so a failure in the first does not
        /// skip the second. The first is TabletMode from the current user's shell key; the second
        /// is OSType from the vendor key under SOFTWARE in the machine hive. OSType picks
        /// g_accentColor, and an unknown value or any read failure sets g_Generic with the blue
        /// accent.
        /// </summary>
        private void UpdateModeFromRegistry()
        {
            try
            {
                // GetValue returns the default 0 when the value is absent; when the key itself is
                // absent it returns null, the int cast throws, and the catch sets false.
                if ((int)Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\ImmersiveShell", "TabletMode", 0) == 1)
                {
                    tabletModeEnabled = true;
                }
                else
                {
                    tabletModeEnabled = false;
                }
            }
            catch (Exception ex)
            {
                tabletModeEnabled = false;
                Console.WriteLine("Exception Occurred enabling touch: {0},{1}", ex.Message, ex.StackTrace.ToString());
            }

            // add othe app specific stuff, like the theme osType
            try
            {
                // Opening the 64-bit view on 64-bit Windows reads the native hive even from a
                // 32-bit process, instead of the redirected 32-bit view.
                RegistryKey localKey = Environment.Is64BitOperatingSystem
                               ? RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                               : RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);

                RegistryKey velvizaKey = localKey.OpenSubKey("SOFTWARE\\Velviza Systems");
                // A missing vendor key gives a null key or null value, the call throws, and the
                // catch below falls back to g_Generic and blue.
                g_osType = velvizaKey.GetValue("OSType").ToString();
                velvizaKey.Close();
                localKey.Close();
                if (string.Equals(g_osType, g_FC5000))
                {
                    g_accentColor = g_velvizaBlueColor;
                }
                else if (string.Equals(g_osType, g_SHC5000))
                {
                    g_accentColor = g_velvizaBlueColor;
                }
                else if (string.Equals(g_osType, g_Mesa2))
                {
                    // g_Mesa2 is the only type with the orange accent; every other known type and
                    // the fallback use blue.
                    g_accentColor = g_velvizaOrangeColor;
                }
                else if (string.Equals(g_osType, g_FC6000))
                {
                    g_accentColor = g_velvizaBlueColor;
                }
                else if (string.Equals(g_osType, g_SHC6000))
                {
                    g_accentColor = g_velvizaBlueColor;
                }
                else
                {
                    // set to default unknown
                    g_osType = g_Generic ;
                    g_accentColor = g_velvizaBlueColor;
                }
            }
            catch (Exception ex)
            {
                g_osType = g_Generic;
                g_accentColor = g_velvizaBlueColor;
                Console.WriteLine("Exception Occurred enabling touch: {0},{1}", ex.Message, ex.StackTrace.ToString());
                return;
            }
        }

        /// <summary>
        /// Copies the new size into Width and Height so the window keeps the size it was given.
        /// </summary>
        public void windowSizeChanged(Object sender, SizeChangedEventArgs e)
        {
            Size newSize = e.NewSize;
            this.Width = newSize.Width;
            this.Height = newSize.Height;
        }

        /// <summary>
        /// Selects the finger-and-stylus profile. When the device's stored name differs from the
        /// newest FST file, it disables all five buttons while UpdateFingerStylusProfile runs.
        /// Afterwards it shows the file name in version form, re-enables the buttons and records
        /// the name as current, so pressing the same button again skips the write.
        /// </summary>
        private async void OnButton1Click(Object sender, RoutedEventArgs e)
        {
            if (!g_cmdLineSilent)
            {
                Button1.Background = new SolidColorBrush(g_buttonFaceSelectedColor);
                Button2.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
                Button3.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
                Button4.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
                Button5.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
            }
            // Equal names mean the device already holds this exact file, so no device write
            // happens and only the display is refreshed.
            if (!string.Equals(g_pelneroProfileFileName, g_fstConfigFileName))
            {
                if (!g_cmdLineSilent)
                {
                    Button1.IsEnabled = false;
                    Button2.IsEnabled = false;
                    Button3.IsEnabled = false;
                    Button4.IsEnabled = false;
                    Button5.IsEnabled = false;
                    HeaderText.Text = g_profileFinStyUpdating;
                }
                await UpdateFingerStylusProfile();
            }
            if (!g_cmdLineSilent)
            {
                // For a 20-character name such as M2TP-FST-00.nnn.xcfg, inserting 'v' at 9 gives
                // 21 characters, and Remove(16, 5) drops '.xcfg', leaving M2TP-FST-v00.nnn, the
                // same form GetVersion gives g_pelneroVerStr.
                string updateText = g_fstConfigFileName.Insert(pelneroVerOffset, "v").Remove(16, 5);
                HeaderText.Text = updateText;
                HeaderText.Foreground = new SolidColorBrush(g_accentColor);
                Button1.IsEnabled = true;
                Button1.Background = new SolidColorBrush(g_accentColor);
                Button2.IsEnabled = true;
                Button3.IsEnabled = true;
                Button4.IsEnabled = true;
                Button5.IsEnabled = true;
                Button1.Focus();
            }

            // Recorded even in silent mode, so a later action in the same run compares against the
            // profile just written.
            g_pelneroProfileFileName = g_fstConfigFileName;
        }

        /// <summary>
        /// Same steps as OnButton1Click, for the finger-only (FIN) profile.
        /// </summary>
        private async void OnButton2Click(Object sender, RoutedEventArgs e)
        {
            if (!g_cmdLineSilent)
            {
                Button2.Background = new SolidColorBrush(g_buttonFaceSelectedColor);
                Button1.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
                Button3.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
                Button4.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
                Button5.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
            }
            if (!string.Equals(g_pelneroProfileFileName, g_finConfigFileName))
            {
                if (!g_cmdLineSilent)
                {
                    Button2.IsEnabled = false;
                    Button1.IsEnabled = false;
                    Button3.IsEnabled = false;
                    Button4.IsEnabled = false;
                    Button5.IsEnabled = false;
                    HeaderText.Text = g_profileFingerUpdating;
                }
                await UpdateFingerProfile();
            }

            if (!g_cmdLineSilent)
            {
                string updateText = g_finConfigFileName.Insert(pelneroVerOffset, "v").Remove(16, 5);
                HeaderText.Text = updateText;
                HeaderText.Foreground = new SolidColorBrush(g_accentColor);
                Button2.IsEnabled = true;
                Button2.Background = new SolidColorBrush(g_accentColor);
                Button1.IsEnabled = true;
                Button3.IsEnabled = true;
                Button4.IsEnabled = true;
                Button5.IsEnabled = true;
                Button2.Focus();
            }
            g_pelneroProfileFileName = g_finConfigFileName;
        }

        /// <summary>
        /// Same steps as OnButton1Click, for the stylus-only (STY) profile.
        /// </summary>
        private async void OnButton3Click(Object sender, RoutedEventArgs e)
        {
            if (!g_cmdLineSilent)
            {
                Button3.Background = new SolidColorBrush(g_buttonFaceSelectedColor);
                Button1.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
                Button2.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
                Button4.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
                Button5.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
            }
            if (!string.Equals(g_pelneroProfileFileName, g_styConfigFileName))
            {
                if (!g_cmdLineSilent)
                {
                    Button3.IsEnabled = false;
                    Button1.IsEnabled = false;
                    Button2.IsEnabled = false;
                    Button4.IsEnabled = false;
                    Button5.IsEnabled = false;
                    HeaderText.Text = g_profileStylusUpdating;
                }
                await UpdateStylusProfile();
            }

            if (!g_cmdLineSilent)
            {
                string updateText = g_styConfigFileName.Insert(pelneroVerOffset, "v").Remove(16, 5);
                HeaderText.Text = updateText;
                HeaderText.Foreground = new SolidColorBrush(g_accentColor);
                Button3.IsEnabled = true;
                Button3.Background = new SolidColorBrush(g_accentColor);
                Button1.IsEnabled = true;
                Button2.IsEnabled = true;
                Button4.IsEnabled = true;
                Button5.IsEnabled = true;
                Button3.Focus();
            }
            g_pelneroProfileFileName = g_styConfigFileName;
        }

        /// <summary>
        /// Same steps as OnButton1Click, for the WET profile, plus a notice after the update.
        /// </summary>
        private async void OnButton4Click(Object sender, RoutedEventArgs e)
        {
            if (!g_cmdLineSilent)
            {
                Button4.Background = new SolidColorBrush(g_buttonFaceSelectedColor);
                Button1.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
                Button2.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
                Button3.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
                Button5.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
            }
            if (!string.Equals(g_pelneroProfileFileName, g_wetConfigFileName))
            {
                if (!g_cmdLineSilent)
                {
                    Button4.IsEnabled = false;
                    Button1.IsEnabled = false;
                    Button2.IsEnabled = false;
                    Button3.IsEnabled = false;
                    Button5.IsEnabled = false;
                    HeaderText.Text = g_profileWetUpdating;
                }
                await UpdateWetProfile();
            }
            if (!g_cmdLineSilent)
            {
                string updateText = g_wetConfigFileName.Insert(pelneroVerOffset, "v").Remove(16, 5);
                HeaderText.Text = updateText;
                HeaderText.Foreground = new SolidColorBrush(g_accentColor);
                Button4.IsEnabled = true;
                Button4.Background = new SolidColorBrush(g_accentColor);
                Button1.IsEnabled = true;
                Button2.IsEnabled = true;
                Button3.IsEnabled = true;
                Button5.IsEnabled = true;
                if (!g_cmdLineNoUser)
                {
                    // Shown after every Button4 press outside silent and nouser mode, whether or
                    // not an update ran.
                    MessageBox.Show(g_profileWetBluntStylus, g_msgCaption, MessageBoxButton.OK);
                }
                Button4.Focus();
            }
            g_pelneroProfileFileName = g_wetConfigFileName;
        }

        /// <summary>
        /// Same steps as OnButton1Click, for the glove (GLV) profile, plus a notice after the
        /// update.
        /// </summary>
        private async void OnButton5Click(Object sender, RoutedEventArgs e)
        {
            if (!g_cmdLineSilent)
            {
                Button5.Background = new SolidColorBrush(g_buttonFaceSelectedColor);
                Button4.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
                Button1.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
                Button2.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
                Button3.Background = new SolidColorBrush(g_buttonFaceNotSelectedColor);
            }
            if (!string.Equals(g_pelneroProfileFileName, g_gloveConfigFileName))
            {
                if (!g_cmdLineSilent)
                {
                    Button5.IsEnabled = false;
                    Button4.IsEnabled = false;
                    Button1.IsEnabled = false;
                    Button2.IsEnabled = false;
                    Button3.IsEnabled = false;
                    HeaderText.Text = g_profileGloveUpdating;
                }
                await UpdateGloveProfile();
            }
            if (!g_cmdLineSilent)
            {
                string updateText = g_gloveConfigFileName.Insert(pelneroVerOffset, "v").Remove(16, 5);
                HeaderText.Text = updateText;
                HeaderText.Foreground = new SolidColorBrush(g_accentColor);
                Button5.IsEnabled = true;
                Button5.Background = new SolidColorBrush(g_accentColor);
                Button4.IsEnabled = true;
                Button1.IsEnabled = true;
                Button2.IsEnabled = true;
                Button3.IsEnabled = true;
                if (!g_cmdLineNoUser)
                {
                    // Shown after every Button5 press outside silent and nouser mode, whether or
                    // not an update ran.
                    MessageBox.Show(g_profileGloveBluntStylus, g_msgCaption, MessageBoxButton.OK);
                }
                Button5.Focus();
            }

            g_pelneroProfileFileName = g_gloveConfigFileName;
        }

        /// <summary>
        /// Focuses the button on any key release and treats Return as a click; the click handler
        /// receives the KeyEventArgs as its RoutedEventArgs. The other four KeyUp handlers do the
        /// same for their buttons.
        /// </summary>
        private void OnButton1KeyUp(Object sender, KeyEventArgs e)
        {
            Button1.Focus();
            if (e.Key == Key.Return)
            {
                OnButton1Click(sender, e);
            }
        }

        private void OnButton2KeyUp(Object sender, KeyEventArgs e)
        {
            Button2.Focus();
            if (e.Key == Key.Return)
            {
                OnButton2Click(sender, e);
            }
        }

        private void OnButton3KeyUp(Object sender, KeyEventArgs e)
        {
            Button3.Focus();
            if (e.Key == Key.Return)
            {
                OnButton3Click(sender, e);
            }
        }

        private void OnButton4KeyUp(Object sender, KeyEventArgs e)
        {
            Button4.Focus();
            if (e.Key == Key.Return)
            {
                OnButton4Click(sender, e);
            }
        }

        private void OnButton5KeyUp(Object sender, KeyEventArgs e)
        {
            Button5.Focus();
            if (e.Key == Key.Return)
            {
                OnButton5Click(sender, e);
            }
        }

        /// <summary>
        /// Asks StartScreenColorsHelper for the user's immersive colour set and the colour of the
        /// named element, freeing the name pointer with FreeCoTaskMem after the type lookup. The
        /// caller must pass memory allocated for CoTaskMem, since this method releases it.
        /// </summary>
        private static Color GetColor(IntPtr pElementName)
        {
            uint pPalettePreference = StartScreenColorsHelper.GetImmersiveUserColorSetPreference(false, false);
            uint pImmersiveColorType = StartScreenColorsHelper.GetImmersiveColorTypeFromName(pElementName);
            Marshal.FreeCoTaskMem(pElementName);
            uint theColor = StartScreenColorsHelper.GetImmersiveColorFromColorSetEx(pPalettePreference, pImmersiveColorType, false, 0);

            //    Returns the IColor in format 0xAABBGGRR

            byte[] buffer = new byte[4];
            // The value is laid out as 0xAABBGGRR, so alpha is the top byte, then blue, green and
            // red; for example, 0xFFD77600 splits into FF, D7, 76 and 00.
            buffer[0] = (byte)((theColor & 0xFF000000) >> 24);
            buffer[1] = (byte)((theColor & 0x00FF0000) >> 16);
            buffer[2] = (byte)((theColor & 0x0000FF00) >> 8);
            buffer[3] = (byte)((theColor & 0x000000FF));
            // The bytes are reordered into ARGB; the example above becomes FromArgb(0xFF, 0x00,
            // 0x76, 0xD7).
            return Color.FromArgb(buffer[0], buffer[3], buffer[2], buffer[1]);
        }

        /// <summary>
        /// Loads the FST file lines and runs the full update. Either failure shows a message and
        /// closes the window, and these boxes do not check the nouser or silent flags.
        /// </summary>
        private async Task UpdateFingerStylusProfile()
        {
            if (!GetProfileFile(@"FST"))
            {
                MessageBox.Show(g_failedToFindProfiles, g_msgCaption, MessageBoxButton.OK);
                this.Close();
                return;
            }

            bool success = await UpdateProfile();
            if (!success)
            {
                MessageBox.Show(g_profileUpdateFailed, g_msgCaption, MessageBoxButton.OK);
                // kick the entire app down, no joy 
                this.Close();
            }
        }

        /// <summary>
        /// Same as UpdateFingerStylusProfile, for the FIN file.
        /// </summary>
        private async Task UpdateFingerProfile()
        {
            if (!GetProfileFile(@"FIN"))
            {
                MessageBox.Show(g_failedToFindProfiles, g_msgCaption, MessageBoxButton.OK);
                // kick the entire app down, no joy 
                this.Close();
                return;
            }

            bool success = await UpdateProfile();
            if (!success)
            {
                MessageBox.Show(g_profileUpdateFailed, g_msgCaption, MessageBoxButton.OK);
                // kick the entire app down, no joy 
                this.Close();
            }
        }

        /// <summary>
        /// Same as UpdateFingerStylusProfile, for the STY file.
        /// </summary>
        private async Task UpdateStylusProfile()
        {
            if (!GetProfileFile(@"STY"))
            {
                MessageBox.Show(g_failedToFindProfiles, g_msgCaption, MessageBoxButton.OK);
                this.Close();
                return;
            }

            bool success = await UpdateProfile();
            if (!success)
            {
                MessageBox.Show(g_profileUpdateFailed, g_msgCaption, MessageBoxButton.OK);
                // kick the entire app down, no joy 
                this.Close();
            }
        }

        /// <summary>
        /// Same as UpdateFingerStylusProfile, for the WET file.
        /// </summary>
        private async Task UpdateWetProfile()
        {
            if (!GetProfileFile(@"WET"))
            {
                MessageBox.Show(g_failedToFindProfiles, g_msgCaption, MessageBoxButton.OK);
                this.Close();
                return;
            }

            bool success = await UpdateProfile();
            if (!success)
            {
                MessageBox.Show(g_profileUpdateFailed, g_msgCaption, MessageBoxButton.OK);
                // kick the entire app down, no joy 
                this.Close();
            }
        }

        /// <summary>
        /// Same as UpdateFingerStylusProfile, for the GLV file.
        /// </summary>
        private async Task UpdateGloveProfile()
        {
            if (!GetProfileFile(@"GLV"))
            {
                MessageBox.Show(g_failedToFindProfiles, g_msgCaption, MessageBoxButton.OK);
                this.Close();
                return;
            }

            bool success = await UpdateProfile();
            if (!success)
            {
                MessageBox.Show(g_profileUpdateFailed, g_msgCaption, MessageBoxButton.OK);
                // kick the entire app down, no joy 
                this.Close();
            }
        }

        /// <summary>
        /// Reads 64 bytes at the T38 address and decodes them as text. The first two characters
        /// choose a branch that cuts fixed-position slices into the version string, the device's
        /// profile file name and the profile type, and then sets g_manType from a known prefix. It
        /// returns missingVersion for blank data, processFail for a failed read and badManType for
        /// an unknown prefix or US code.
        /// </summary>
        private async Task<int> GetVersion()
        {
            string decode;
            string prePart;
            bool success;

            // get version
            success = await readMxtCtrl(g_T38Address, t38Size);
            if (success)
            {
                // g_dataBuffer holds the bytes just read; UTF-8 decoding keeps one character per
                // byte for ASCII text, which the fixed offsets below rely on.
                decode = System.Text.Encoding.UTF8.GetString(g_dataBuffer, 0, g_dataBuffer.Length);
                // All-NUL or empty data counts as an unwritten version block, which OnLoad reports
                // as missingVersion rather than a read failure.
                if (string.IsNullOrEmpty(decode.Trim('\0')))
                {
                    // treat as if user data not present
                    return missingVersion;
                }

                // Get subparts of these first few chars -- "DW" or "FW" for dawar or us match respectively
                prePart = decode.Substring(0, 2);
                // The DW and FW branches share a layout: the profile slice is characters 20 to 34
                // and the type is characters 25 to 27.
                if (string.Equals(prePart, g_dw))
                {
                    // DAWAR Man Type get profile number either from Mesa PN or Version number (V + PN)
                    // Velviza PN usage 
                    // Dawar PNs are either original or manA or manB style and specific profiles per profile type : FST, FIN, STY
                    // check to see if Mesa2Opt EFIG PN && version number match within file name
                    g_dawarVerStr = decode.Substring(0, dawarVerOffset);
                    // If characters 20 to 34 read M2TP-FST-00.nnn, this gives M2TP-FST-v00.nnn.
                    g_pelneroVerStr = decode.Substring(20, 15).Insert(pelneroVerOffset, g_v);
                    // The same slice with '.xcfg' appended gives M2TP-FST-00.nnn.xcfg, the form
                    // that the button handlers and OnLoad compare with the file names
                    // CheckForProfiles found.
                    g_pelneroProfileFileName = decode.Substring(20, 15).Insert(pelneroFileNameOffset, g_xcfg);
                    // After Remove(0, 5) the 16 characters shrink to 11, and Remove(3, 8) keeps
                    // the first 3, so the example yields FST.
                    g_profileType = g_pelneroVerStr.Remove(0, pelneroTypeOffset).Remove(3, pelneroTypeEndClean);

                    prePart = decode.Substring(0, 7);
                    // A DW prefix with any other seven-character code leaves g_manType unchanged
                    // and still returns processSuccess; with g_manType 0, the later file lookup
                    // fails.
                    if (string.Equals(prePart, g_DW01812))
                    {
                        g_manType = dawarOrig;
                    }
                }
                else if (string.Equals(prePart, g_fw))
                {
                    //
                    // FreeWay Man Type get profile number either from Mesa PN or Version number (DawarVerStr + PN)
                    // both types identical for pelnero OEM2 file set

                    // Four lines carry the dawar version string forward to the new order version string
                    // using hard coded char offsets
                    // 
                    g_dawarVerStr = decode.Substring(0, pelneroNewVerOffset);
                    // Same slicing as the DW branch; only the length of the leading text kept in
                    // g_dawarVerStr differs.
                    g_pelneroVerStr = decode.Substring(20, 15).Insert(pelneroVerOffset, g_v);
                    g_pelneroProfileFileName = decode.Substring(20, 15).Insert(pelneroFileNameOffset, g_xcfg);
                    g_profileType = g_pelneroVerStr.Remove(0, pelneroTypeOffset).Remove(3, pelneroTypeEndClean);

                    prePart = decode.Substring(0, 7);
                    // FW codes split into two manufacturer types, each with its own M2TP file set.
                    if (string.Equals(prePart, g_FW00532))
                    {
                        g_manType = dawarManA;
                    }
                    else if (string.Equals(prePart, g_FW00844))
                    {
                        g_manType = dawarManB;
                    }
                }
                else if (string.Equals(prePart, g_us))
                {
                    // 
                    // Man Type check for microstack part number below - 
                    // V*USMP-T070-080128-0070-I2CC**116*PELNERO05*1*Mavericks*

                    int offset_M = 38;
                    // Works on the first 38 characters; character 20 decides between the short
                    // layout (an 'M' there) and the long one.
                    string stringMember = decode.Substring(0, offset_M);
                    if (string.Equals(stringMember.Substring(20, 1), g_m))
                    {
                        int USMPNewVerOffset = 29;
                        // The short layout is cut to 29 characters, so the profile tail is the 9
                        // characters from index 20 to 28.
                        decode = decode.Substring(0, USMPNewVerOffset);
                        g_dawarVerStr = decode.Remove(pelneroUSMICROShortVerOffset);
                        // A tail such as MFST03nnn becomes M3TP-FST03nnn, then M3TP-FST-03nnn,
                        // then M3TP-FST-03.nnn, and finally M3TP-FST-v03.nnn after 'v' is inserted
                        // at 9.
                        g_pelneroVerStr = decode.Remove(0, 20).Insert(1, "3TP-").Insert(8, "-").Insert(11, g_period).Insert(pelneroVerOffset, g_v);
                        // The same three inserts followed by '.xcfg' at 15 turn the example into
                        // M3TP-FST-03.nnn.xcfg, which fits the M3TP file patterns.
                        g_pelneroProfileFileName = decode.Remove(0, 20).Insert(1, "3TP-").Insert(8, "-").Insert(11, g_period).Insert(pelneroFileNameOffset, g_xcfg);
                        g_profileType = g_pelneroVerStr.Remove(0, pelneroTypeOffset).Remove(3, pelneroTypeEndClean);

                        // Short codes are 18 characters with no dashes; the four known codes map
                        // to manufacturer types 4 to 7.
                        prePart = decode.Substring(0, 18);
                        if (string.Equals(prePart, g_USMICROMCPShortA2))
                        {
                            g_manType = usmpMcpA2;
                        }
                        else if (string.Equals(prePart, g_USMICROMAVShortB1))
                        {
                            g_manType = usmpMavB1;
                        }
                        else if (string.Equals(prePart, g_USMICROMAVShortC1))
                        {
                            g_manType = usmpMavC1;
                        }
                        else if (string.Equals(prePart, g_USMICROMAVShortG0))
                        {
                            g_manType = usmpMavG0;
                        }
                        else
                        {
                            return badManType;
                        }
                    }
                    else
                    {
                        decode = decode.Substring(0, offset_M);
                        g_dawarVerStr = decode.Remove(pelneroUSMICROVerOffset);
                        // Characters 23 to 37 are taken as the 15-character slice, then handled
                        // like the DW and FW slices.
                        g_pelneroVerStr = decode.Remove(0, 23).Insert(pelneroVerOffset, g_v);
                        g_pelneroProfileFileName = decode.Remove(0, 23).Insert(pelneroFileNameOffset, g_xcfg);
                        g_profileType = g_pelneroVerStr.Remove(0, pelneroTypeOffset).Remove(3, pelneroTypeEndClean);
                        // Long codes are 21 characters with dashes; there is no long form of the
                        // G0 code, so that type returns badManType here.
                        prePart = decode.Substring(0, 21);
                        if (string.Equals(prePart, g_USMICROMCPA2))
                        {
                            g_manType = usmpMcpA2;
                        }
                        else if (string.Equals(prePart, g_USMICROMAVB1))
                        {
                            g_manType = usmpMavB1;
                        }
                        else if (string.Equals(prePart, g_USMICROMAVC1))
                        {
                            g_manType = usmpMavC1;
                        }
                        else
                        {
                            return badManType;
                        }
                    }
                }
                else
                {
                    // unknown version string prefix
                    return badManType;
                }
            }
            else
            {
                // A failed read is reported as processFail, separate from blank data, so OnLoad
                // can show the version-read failure message.
                return processFail;
            }

            return processSuccess;
        }

        /// <summary>
        /// Maps the type to the file CheckForProfiles chose and loads its lines into
        /// g_profileContents; it returns false only for an unknown type string.
        /// </summary>
        private bool GetProfileFile(string profileType)
        {
            string profileFileName;
            string currentProfileFileName = "stuff";

            if (string.Equals(profileType, @"FST"))
            {
                currentProfileFileName = g_fstConfigFileName;
            }
            else if (string.Equals(profileType, @"FIN"))
            {
                currentProfileFileName = g_finConfigFileName;
            }
            else if (string.Equals(profileType, @"GLV"))
            {
                currentProfileFileName = g_gloveConfigFileName;
            }
            else if (string.Equals(profileType, @"STY"))
            {
                currentProfileFileName = g_styConfigFileName;
            }
            else if (string.Equals(profileType, @"WET"))
            {
                currentProfileFileName = g_wetConfigFileName;
            }
            else
            {
               return false;
            }

            profileFileName = g_targetDir + @"\" + currentProfileFileName;
            // Reads the whole file at once; it is read again on each update, so edits to the file
            // between presses are picked up.
            g_profileContents = File.ReadAllLines(profileFileName, System.Text.Encoding.UTF8);

            return true;
        }

        /// <summary>
        /// Walks the file's lines from the top and builds one contiguous image. Sections before the
        /// T68 header are ignored; T68 sets the base address; each later '[' header is read through
        /// GetAddrSize and GetObjectData; the T113 header ends the walk. The file must contain the
        /// T113 header, because the loop stops only there.
        /// </summary>
        private void parseXCFGFile()
        {
            g_strCount = 0;
            g_profileUpdateBuffIndex = 0;
            g_bIsT100 = false;
            g_bMoreToLoad = true;
            g_imageBaseAddr = 0;

            // Clears bytes left from an earlier parse; only g_imageSize bytes are sent anyway.
            Array.Clear(g_profileUpdateBuff, 0, g_profileUpdateBuff.Length);

            while (g_bMoreToLoad)
            {
                g_currentStr = g_profileContents[g_strCount];

                string firstCharStr;

                // Read in a line from the profile file

                if ("" != g_currentStr)
                {
                    // A header line is recognised by its first character being '['; the
                    // exact-match headers below are checked first.
                    firstCharStr = g_currentStr.Substring(0, 1);
                }
                else
                {
                    // if nothing is there use an illegal char
                    firstCharStr = "1" + "q" + "z";
                }

                if (string.Equals(g_SerialDataCmdT68, g_currentStr))
                {
                    // Reads the two tag lines after the header; the T68 address becomes the start
                    // of the whole image.
                    GetAddrSize();
                    g_imageBaseAddr = g_objectAddress;
                    GetObjectData();
                }
                else if (string.Equals(g_MultiTouchT100, g_currentStr))
                {
                    GetAddrSize();
                    // The flag is raised only around this section's data so the clip-offset
                    // handling can't affect other sections.
                    g_bIsT100 = true;
                    GetObjectData();
                    g_bIsT100 = false;
                }
                else if (string.Equals(g_SelfCapMeasCfgT113, g_currentStr))
                {
                    // Cleared before GetObjectData, so that call records g_imageSize instead of
                    // stepping to the next line.
                    g_bMoreToLoad = false;
                    GetAddrSize();
                    GetObjectData();
                }
                else if (string.Equals("[", firstCharStr) && (g_imageBaseAddr > 0))
                {
                    // Each such section is appended right after the previous one, so its bytes
                    // land at g_imageBaseAddr plus the running buffer offset; the OBJECT_ADDRESS
                    // value read here does not change where they go.
                    GetAddrSize();
                    GetObjectData();
                }

                else
                {
                    // get nxt 
                    g_strCount++;
                }
            }
        }

        /// <summary>
        /// Advances to the two lines after a header and reads the OBJECT_ADDRESS= and OBJECT_SIZE=
        /// tags as decimal integers. Each line must be at least as long as its tag (15 and 12
        /// characters), since the tag test takes a fixed-length substring.
        /// </summary>
        private void GetAddrSize()
        {
            g_strCount++;
            g_currentStr = g_profileContents[g_strCount];
            // check for objAddr tag
            if (string.Equals("OBJECT_ADDRESS=", g_currentStr.Substring(0, 15)))
            {
                // if so, tag. trim the siz off and we have the raw obj_addr
                g_currentStr = g_currentStr.Substring(15);
                // int.Parse takes decimal text, so an address such as 1024 must be written in
                // decimal.
                g_objectAddress = int.Parse(g_currentStr);
            }

            g_strCount++;
            g_currentStr = g_profileContents[g_strCount];
            // check for objSize tag
            if (string.Equals("OBJECT_SIZE=", g_currentStr.Substring(0, 12)))
            {
                // if so, tag. trim the tag off and we have the raw obj_size
                g_currentStr = g_currentStr.Substring(12);
                g_objectSize = int.Parse(g_currentStr);
            }
        }

        /// <summary>
        /// Reads data lines until the widths add up to g_objectSize, writing each value into the
        /// image buffer little-endian. A line such as '3 a2 b=300' gives offset 3, width 2 (the
        /// last character before the second space) and value 300, so 0x2C and then 0x01 are
        /// appended. A width other than 1, 2 or 4 shows a message without counting any bytes, and
        /// the loop reads the next line toward the same size.
        /// </summary>
        private void GetObjectData()
        {
            int byteCount = 0;

            while (byteCount < g_objectSize)
            {
                g_strCount++;
                g_currentStr = g_profileContents[g_strCount];

                // parse ofsettag
                //
                byte regOffset;
                byte byteCntFlag;
                byte configVal;

                int nextBreak = 0;
                // The text before the first space is the register offset within the section,
                // parsed as a byte (0 to 255).
                nextBreak = g_currentStr.IndexOf(' ');
                regOffset = byte.Parse(g_currentStr.Substring(0, nextBreak));

                // load break
                nextBreak = g_currentStr.IndexOf(' ', nextBreak + 1);
                // The width digit is the last character before the second space, whatever precedes
                // it in that field.
                int byteCntBreak = nextBreak - 1;
                string byteCntStr = g_currentStr.Substring(byteCntBreak, 1);
                byteCntFlag = byte.Parse(byteCntStr.Substring(0, 1));

                // trim the hex tag out
                nextBreak = g_currentStr.IndexOf('=', nextBreak + 1);

                // check the byteflag and make decision how to read in the arg
                // 1, 2 or 4 bytes

                if (1 == byteCntFlag)
                {
                    // The value is everything after the first '=' that follows the second space.
                    byteCntStr = g_currentStr.Substring(nextBreak + 1);

                    if (g_bIsT100)
                    {

                        // Only these four offsets inside T100 accept signed decimal text;
                        // everywhere else a single-byte value must parse as 0 to 255.
                        if ((XLOCLIP == regOffset) || (XHICLIP == regOffset) || (YLOCLIP == regOffset) || (YHICLIP == regOffset))
                        {
                            decimal theDecimal;
                            if (decimal.TryParse(byteCntStr, (System.Globalization.NumberStyles.Number), null, out theDecimal))
                            {
                               // Negative values are stored as two's complement: -1 becomes 0x100
                               // - 1 = 255.
                               if(0 <= theDecimal)
                                  configVal = (byte)(theDecimal);
                               else
                                  configVal = (byte)(0x100 + theDecimal);
                            }
                            else
                            {
                                // Text that does not parse as a number is stored as 0 instead of
                                // stopping the parse.
                                configVal = 0;
                            }
                        }
                        else
                        {
                            configVal = byte.Parse(byteCntStr);
                        }
                    }
                    else
                    {
                        configVal = byte.Parse(byteCntStr);
                    }
                    g_profileUpdateBuff[g_profileUpdateBuffIndex] = configVal;
                    g_profileUpdateBuffIndex++;

                    byteCount = byteCount + 1;
                }
                else if (2 == byteCntFlag)
                {
                    byteCntStr = g_currentStr.Substring(nextBreak + 1);
                    // Two-byte values must fit a signed 16-bit integer (-32768 to 32767).
                    Int16 tmpInt16 = Int16.Parse(byteCntStr);

                    // Low byte first: 300 = 0x012C is written as 0x2C, 0x01.
                    byte tmpNHByte = (byte)(tmpInt16 >> 0);
                    byte tmpHByte = (byte)(tmpInt16 >> 8);
                    g_profileUpdateBuff[g_profileUpdateBuffIndex] = tmpNHByte;
                    g_profileUpdateBuffIndex++;
                    g_profileUpdateBuff[g_profileUpdateBuffIndex] = tmpHByte;
                    g_profileUpdateBuffIndex++;
                    // Add for twobyte
                    byteCount = byteCount + 2;
                }
                else if (4 == byteCntFlag)
                {
                    byteCntStr = g_currentStr.Substring(nextBreak + 1);
                    // Four-byte values must fit a signed 32-bit integer and are written low byte
                    // first, the same way as the two-byte case.
                    Int32 tmpInt32 = Int32.Parse(byteCntStr);

                    byte tmpLLByte = (byte)(tmpInt32 >> 0);
                    byte tmpLMByte = (byte)(tmpInt32 >> 8);
                    byte tmpHMByte = (byte)(tmpInt32 >> 16);
                    byte tmpHHByte = (byte)(tmpInt32 >> 24);
                    g_profileUpdateBuff[g_profileUpdateBuffIndex] = tmpLLByte;
                    g_profileUpdateBuffIndex++;
                    g_profileUpdateBuff[g_profileUpdateBuffIndex] = tmpLMByte;
                    g_profileUpdateBuffIndex++;
                    g_profileUpdateBuff[g_profileUpdateBuffIndex] = tmpHMByte;
                    g_profileUpdateBuffIndex++;
                    g_profileUpdateBuff[g_profileUpdateBuffIndex] = tmpHHByte;
                    g_profileUpdateBuffIndex++;

                    // Add for fourbyte
                    byteCount = byteCount + 4;
                }
                else
                {
                    // unknown byte count flag
                    MessageBox.Show(g_noProfileVersion, g_msgCaption, MessageBoxButton.OK);
                }
            }

            // Steps to the line after the last data line; parseXCFGFile examines that line as the
            // next possible header.
            if (g_bMoreToLoad)
            {
                g_strCount++;
                g_currentStr = g_profileContents[g_strCount];
            }
            else
            {
                // last object loaded, keep the image size
                g_imageSize = g_profileUpdateBuffIndex;
            }

            return;
        }

        /// <summary>
        /// Parses the loaded file, enables device messages on the first call, writes the image at
        /// the T68 address, backs it up and calibrates; each step runs only if the one before
        /// succeeded. In command-line mode with 'close' it queues the window close whatever the
        /// result.
        /// </summary>
        private async Task<bool> UpdateProfile()
        {

            bool result = true;
            // g_profileContents must already hold the file's lines, which GetProfileFile provides.
            parseXCFGFile();

            // Messages must be on before the backup and calibrate steps, because both wait for T6
            // statuses that arrive through MessageReceived.
            if (!g_bMsgsEnabled)
            {
                result = await enableMessagesCtrl();
                if( !result)
                {
                    MessageBox.Show(g_errorFromDll, g_msgCaption, MessageBoxButton.OK);
                }
                else
                {
                    g_bMsgsEnabled = true;
                }
            }

            if (result)
            {
                // write memory
                result = await writeMxtCtrl(g_imageBaseAddr, g_profileUpdateBuff, g_imageSize);
                if (!result)
                {
                    MessageBox.Show(g_errorFromDll, g_msgCaption, MessageBoxButton.OK);
                }
                else
                {
                   // Backup runs only after a successful write, so a failed write never gets
                   // stored.
                   result = await nvramPrgCtrl();
                   if (!result)
                   {
                       MessageBox.Show(g_errorFromDll, g_msgCaption, MessageBoxButton.OK);
                   }
                   else
                   {
                       // Calibration comes last, after the new configuration is written and backed
                       // up.
                       result = await touchCalibrate();
                       if (!result)
                       {
                          MessageBox.Show(g_errorFromDll, g_msgCaption, MessageBoxButton.OK);
                       }
                   }
                }
            }

            if (g_cmdLineMode && !g_cmdLineAppState)
            {
                await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    CloseAppCmdLineMode();
                }));

            }

            return result;
        }

        /// <summary>
        /// Reads the entry count at address 6, then 6 bytes per entry from address 7, and copies
        /// address, size, instances and report-ID count into the fields of each known type. It
        /// keeps a running report-ID tally starting at 1; for example, an entry with instances byte
        /// 0 and 1 ID gets 1 to 1, and a following entry with instances byte 1 and 10 IDs gets 2 to
        /// 21.
        /// </summary>
        private async Task<bool> readMxtObjectList()
        {
            int ai;
            int objectNum;
            int objectNumBytes;
            byte reportID = 1;
            byte minReportID;
            byte maxReportID;

            bool successFlag = false;

            // read num of ctrl Objects
            bool success = await readMxtCtrl(g_ObjNumAddr, g_oneCount);
            if (success)
            {
                // Must be copied before the next read, which replaces g_dataBuffer with the table.
                objectNum = g_dataBuffer[0];
                // readtable is 6 bytes   *numCtrlObjects
                objectNumBytes = objectNum * g_objTblSize;
                bool success2 = await readMxtCtrl(g_objBaseAddr, objectNumBytes);
                if (success2)
                {

                    // iterate thru all
                    for (ai = 0; ai < objectNumBytes; ai += g_objTblSize)
                    {
                        // The address is little-endian; BitConverter.ToUInt16 below assumes a
                        // little-endian host, as on Windows x86 and x64.
                        byte lByte = g_dataBuffer[ai + 1];
                        byte hByte = g_dataBuffer[ai + 2];
                        byte[] addrArray = { lByte, hByte };
                        byte numReportIDs = g_dataBuffer[ai + 5];
                        byte instances = g_dataBuffer[ai + 4];
                        // The table byte is one less than the instance count, so 0 means one
                        // instance; the stored g_*instances fields keep the raw byte.
                        instances += 1;

                        if (0 != numReportIDs)
                        {
                            minReportID = reportID;
                            // Byte arithmetic wraps past 255 in the default unchecked context.
                            reportID += (byte)(instances * numReportIDs);
                            maxReportID = (byte)(reportID - 1);
                        }
                        else
                        {
                            // Types without report IDs get 0 for both ends and do not use up any
                            // IDs.
                            minReportID = 0;
                            maxReportID = 0;
                        }

                        switch (g_dataBuffer[ai])
                        {
                            case g_T37objectID:
                                g_T37Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T37Size = g_dataBuffer[ai + 3];
                                g_T37instances = g_dataBuffer[ai + 4];
                                g_T37numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T44objectID:
                                g_T44Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T44Size = g_dataBuffer[ai + 3];
                                g_T44instances = g_dataBuffer[ai + 4];
                                g_T44numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T5objectID:
                                g_T5Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T5Size = g_dataBuffer[ai + 3];
                                g_T5instances = g_dataBuffer[ai + 4];
                                g_T5numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T6objectID:
                                g_T6Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T6Size = g_dataBuffer[ai + 3];
                                g_T6instances = g_dataBuffer[ai + 4];
                                g_T6numReportIDs = g_dataBuffer[ai + 5];
                                // T6 statuses are recognised by this first ID, so the T6 entry
                                // must come from this table before messages are enabled.
                                g_T6ReportID = minReportID;
                                break;

                            case g_T68objectID:
                                g_T68Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T68Size = g_dataBuffer[ai + 3];
                                g_T68instances = g_dataBuffer[ai + 4];
                                g_T68numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T38objectID:
                                g_T38Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T38Size = g_dataBuffer[ai + 3];
                                g_T38instances = g_dataBuffer[ai + 4];
                                g_T38numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T71objectID:
                                g_T71Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T71Size = g_dataBuffer[ai + 3];
                                g_T71instances = g_dataBuffer[ai + 4];
                                g_T71numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T110objectID:
                                g_T110Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T110Size = g_dataBuffer[ai + 3];
                                g_T110instances = g_dataBuffer[ai + 4];
                                g_T110numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T7objectID:
                                g_T7Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T7Size = g_dataBuffer[ai + 3];
                                g_T7instances = g_dataBuffer[ai + 4];
                                g_T7numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T8objectID:
                                g_T8Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T8Size = g_dataBuffer[ai + 3];
                                g_T8instances = g_dataBuffer[ai + 4];
                                g_T8numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T15objectID:
                                g_T15Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T15Size = g_dataBuffer[ai + 3];
                                g_T15instances = g_dataBuffer[ai + 4];
                                g_T15numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T18objectID:
                                g_T18Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T18Size = g_dataBuffer[ai + 3];
                                g_T18instances = g_dataBuffer[ai + 4];
                                g_T18numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T19objectID:
                                g_T19Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T19Size = g_dataBuffer[ai + 3];
                                g_T19instances = g_dataBuffer[ai + 4];
                                g_T19numReportIDs = g_dataBuffer[ai + 5];
                                g_T19ReportID = minReportID;
                                break;

                            case g_T25objectID:
                                g_T25Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T25Size = g_dataBuffer[ai + 3];
                                g_T25instances = g_dataBuffer[ai + 4];
                                g_T25numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T40objectID:
                                g_T40Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T40Size = g_dataBuffer[ai + 3];
                                g_T40instances = g_dataBuffer[ai + 4];
                                g_T40numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T42objectID:
                                g_T42Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T42Size = g_dataBuffer[ai + 3];
                                g_T42instances = g_dataBuffer[ai + 4];
                                g_T42numReportIDs = g_dataBuffer[ai + 5];
                                g_T42ReportIDMin = minReportID;
                                g_T42ReportIDMax = maxReportID;
                                break;

                            case g_T43objectID:
                                g_T43Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T43Size = g_dataBuffer[ai + 3];
                                g_T43instances = g_dataBuffer[ai + 4];
                                g_T43numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T46objectID:
                                g_T46Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T46Size = g_dataBuffer[ai + 3];
                                g_T46instances = g_dataBuffer[ai + 4];
                                g_T46numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T47objectID:
                                g_T47Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T47Size = g_dataBuffer[ai + 3];
                                g_T47instances = g_dataBuffer[ai + 4];
                                g_T47numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T56objectID:
                                g_T56Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T56Size = g_dataBuffer[ai + 3];
                                g_T56instances = g_dataBuffer[ai + 4];
                                g_T56numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T61objectID:
                                g_T61Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T61Size = g_dataBuffer[ai + 3];
                                g_T61instances = g_dataBuffer[ai + 4];
                                g_T61numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T65objectID:
                                g_T65Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T65Size = g_dataBuffer[ai + 3];
                                g_T65instances = g_dataBuffer[ai + 4];
                                g_T65numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T70objectID:
                                g_T70Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T70Size = g_dataBuffer[ai + 3];
                                g_T70instances = g_dataBuffer[ai + 4];
                                g_T70numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T72objectID:
                                g_T72Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T72Size = g_dataBuffer[ai + 3];
                                g_T72instances = g_dataBuffer[ai + 4];
                                g_T72numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T77objectID:
                                g_T77Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T77Size = g_dataBuffer[ai + 3];
                                g_T77instances = g_dataBuffer[ai + 4];
                                g_T77numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T78objectID:
                                g_T78Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T78Size = g_dataBuffer[ai + 3];
                                g_T78instances = g_dataBuffer[ai + 4];
                                g_T78numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T79objectID:
                                g_T79Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T79Size = g_dataBuffer[ai + 3];
                                g_T79instances = g_dataBuffer[ai + 4];
                                g_T79numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T80objectID:
                                g_T80Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T80Size = g_dataBuffer[ai + 3];
                                g_T80instances = g_dataBuffer[ai + 4];
                                g_T80numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T92objectID:
                                g_T92Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T92Size = g_dataBuffer[ai + 3];
                                g_T92instances = g_dataBuffer[ai + 4];
                                g_T92numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T93objectID:
                                g_T93Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T93Size = g_dataBuffer[ai + 3];
                                g_T93instances = g_dataBuffer[ai + 4];
                                g_T93numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T95objectID:
                                g_T95Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T95Size = g_dataBuffer[ai + 3];
                                g_T95instances = g_dataBuffer[ai + 4];
                                g_T95numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T96objectID:
                                g_T96Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T96Size = g_dataBuffer[ai + 3];
                                g_T96instances = g_dataBuffer[ai + 4];
                                g_T96numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T97objectID:
                                g_T97Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T97Size = g_dataBuffer[ai + 3];
                                g_T97instances = g_dataBuffer[ai + 4];
                                g_T97numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T98objectID:
                                g_T98Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T98Size = g_dataBuffer[ai + 3];
                                g_T98instances = g_dataBuffer[ai + 4];
                                g_T98numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T100objectID:
                                g_T100Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T100Size = g_dataBuffer[ai + 3];
                                g_T100instances = g_dataBuffer[ai + 4];
                                // Stored as the table byte minus 2; as a byte, a table value below
                                // 2 wraps, so 1 becomes 255.
                                g_T100numReportIDs = (byte)(g_dataBuffer[ai + 5] - 2);
                                g_T100ReportIDMin = minReportID;
                                g_T100ReportIDMax = maxReportID;
                                break;

                            case g_T104objectID:
                                g_T104Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T104Size = g_dataBuffer[ai + 3];
                                g_T104instances = g_dataBuffer[ai + 4];
                                g_T104numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T108objectID:
                                g_T108Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T108Size = g_dataBuffer[ai + 3];
                                g_T108instances = g_dataBuffer[ai + 4];
                                g_T108numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T109objectID:
                                g_T109Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T109Size = g_dataBuffer[ai + 3];
                                g_T109instances = g_dataBuffer[ai + 4];
                                g_T109numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T111objectID:
                                g_T111Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T111Size = g_dataBuffer[ai + 3];
                                g_T111instances = g_dataBuffer[ai + 4];
                                g_T111numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T112objectID:
                                g_T112Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T112Size = g_dataBuffer[ai + 3];
                                g_T112instances = g_dataBuffer[ai + 4];
                                g_T112numReportIDs = g_dataBuffer[ai + 5];
                                break;

                            case g_T113objectID:
                                g_T113Address = BitConverter.ToUInt16(addrArray, 0);
                                g_T113Size = g_dataBuffer[ai + 3];
                                g_T113instances = g_dataBuffer[ai + 4];
                                g_T113numReportIDs = g_dataBuffer[ai + 5];
                                break;


                            // Unlisted types still counted toward the report-ID tally above, so
                            // IDs stay aligned for the types after them.
                            default:
                                break;
                        }
                    }
                    successFlag = true;
                }
                else
                {
                    successFlag = false;
                }
            }
            else
            {
                successFlag = false;
            }

            return successFlag;
        }

        /// <summary>
        /// Starts a device scan and waits for its completion event; it returns true only for
        /// DeviceFound and false for any other result or an exception.
        /// </summary>
        private async Task<bool> findTouchCtrl()
        { 
          try
          {
            ScanForDeviceCompletedEventArgs resultArgs = null;
            // A local handler captures the event arguments; the loop below polls for them, and the
            // handler is detached afterwards so later scans do not reuse it.
            EventHandler<ScanForDeviceCompletedEventArgs> onCompleted = (sender, args) => { resultArgs = args; };
            rawHideDll.ScanForDeviceCompleted += onCompleted;
            rawHideDll.ScanForDevice(0);
            // Polls every 10 ms with no upper bound, so the method waits until the library raises
            // the completion event.
            while (resultArgs == null)
            {
                await Task.Delay(10);
            }
            rawHideDll.ScanForDeviceCompleted -= onCompleted;
            

            if ((int)resultArgs.DeviceScanResult == 0) 
            {
                return false;
            }
            else if (resultArgs.DeviceScanResult == DeviceScanResultType.DeviceFound)
            {
              return true;
            }

            return false;
          }
          catch (Exception ex)
          {
              Console.WriteLine("Exception Occurred finding the touch controller: {0},{1}", ex.Message, ex.StackTrace.ToString());
              return false;
          }
        }

        /// <summary>
        /// Reads numBytes from ctrlAddress and waits for completion in the same one-shot style as
        /// findTouchCtrl. On success it stores the data in g_dataBuffer for the caller; on failure
        /// it shows a message and returns false.
        /// </summary>
        private async Task<bool> readMxtCtrl(int ctrlAddress, int numBytes)
        {
            try
            {
                ReadMemoryCompletedEventArgs resultArgs = null;
                EventHandler<ReadMemoryCompletedEventArgs> onCompleted = (sender, args) => { resultArgs = args; };
                rawHideDll.ReadMemoryCompleted += onCompleted;
                rawHideDll.ReadMemory(ctrlAddress, numBytes);
                
                while (resultArgs == null)
                {
                    await Task.Delay(10);
                }
                rawHideDll.ReadMemoryCompleted -= onCompleted;

                // simple call status
                if (resultArgs.OperationSucceeded == true)
                {
                    // Replaces the shared buffer; readMxtObjectList and GetVersion read from it
                    // right after this returns.
                    g_dataBuffer = resultArgs.GetData();
                    return true;
                }
                else
                {
                    // Error reading data from the device
                    MessageBox.Show(g_errorFromDll, g_msgCaption, MessageBoxButton.OK);
                    return false;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception Occurred reading the touch controller addresses: {0},{1}", ex.Message, ex.StackTrace.ToString());
                return false;
            }
        }

        /// <summary>
        /// Sends the first numBytes of writeData to writeAddress and waits for completion; the
        /// one-byte T6 commands rely on this to send only g_T6Data[0].
        /// </summary>
        private async Task<bool> writeMxtCtrl(int writeAddress, byte[] writeData, int numBytes)
        {
            try
            {
                WriteMemoryCompletedEventArgs resultArgs = null;
                EventHandler<WriteMemoryCompletedEventArgs> onCompleted = (sender, args) => { resultArgs = args; };
                rawHideDll.WriteMemoryCompleted += onCompleted;
                // Take limits the copy to numBytes, so the 4096-byte image buffer is sent only up
                // to g_imageSize.
                rawHideDll.WriteMemory(writeAddress, writeData.Take(numBytes).ToArray());
                
                while (resultArgs == null)
                {
                    await Task.Delay(10);
                }
                rawHideDll.WriteMemoryCompleted -= onCompleted;

                // simple call status
                if (resultArgs.OperationSucceeded == true)
                {
                    return true;
                }
                else
                {
                    // Error writing data from the device
                    MessageBox.Show(g_errorFromDll, g_msgCaption, MessageBoxButton.OK);

                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception Occurred writing the touch controller addresses: {0},{1}", ex.Message, ex.StackTrace.ToString());
                return false;
            }
        }

        /// <summary>
        /// Turns on device messages through the library using the T5 address and size, then polls
        /// for a T6 status. It returns true whenever the library reports success, whatever the
        /// status turns out to be.
        /// </summary>
        private async Task<bool> enableMessagesCtrl()
        {
            try
            { 
                EnableMessagesCompletedEventArgs resultArgs = null;
                EventHandler<EnableMessagesCompletedEventArgs> onCompleted = (sender, args) => { resultArgs = args; };
                rawHideDll.EnableMessagesCompleted += onCompleted;
                // Passes the T5 size minus 2 as the length argument.
                rawHideDll.EnableMessages(g_T5Address, g_T5Size - 2, false);
                while (resultArgs == null)
                {
                   await Task.Delay(10);
                }
                rawHideDll.EnableMessagesCompleted -= onCompleted;

                 // should be method call success result
                if (resultArgs.OperationSucceeded == true)
                {
                   // Gives the device 50 ms before polling, then checks up to 10 times at 15 ms
                   // intervals, about 200 ms in all.
                   await Task.Delay(50);

                   //
                   // get message and make sure reset is zero status ok
                   int timeout = 10;
                   byte reply = 0x00;
                
                   do
                   {
                      await Task.Delay(15);
                      reply = T6MsgCheck();
                      timeout--;
                   } while((reply == 0xff) && (timeout !=0)); // message not in yet, wait 15ms 10x

                   // Both branches return true; only the library's completion status decides the
                   // result, and the poll simply consumes any pending T6 status.
                   if(0x00 == reply)
                   {
                      return true;
                   }
                   else
                   {
                     // a non zero status does not stop messages being enabled
                     return true;
                   }
                }
                else 
                {
                    return false;
                }         
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception Occurred enabling touch controller messages: {0},{1}", ex.Message, ex.StackTrace.ToString());
                return false;
            }
        }

        /// <summary>
        /// Writes the calibrate command to T6 + 2 and waits for a T6 status; it returns true only
        /// for a status of 0x00, so a missing message (0xFF after eight polls) counts as failure.
        /// </summary>
        private async Task<bool> touchCalibrate()
        {
            // send calibrate command
            //
            g_T6Data[0] = CalibrateCmd;

            // A failed write shows a box but still goes on to poll, so the result comes from the
            // status check.
            bool success = await writeMxtCtrl(g_T6Address + CalibrateOffset, g_T6Data, g_oneCount);
            
            if (!success)
            {
               MessageBox.Show("touchCalibrate", "Calibrate Cmd Failed", MessageBoxButton.OK);
            }
            
            // 50 ms before the first poll, then up to 8 polls at 20 ms intervals, about 210 ms in
            // all.
            await Task.Delay(50);

            // get message and make sure calibrate is zero status ok
            //
            int nTimeout = 8;
            byte nReply = 0x00;
            do
            {
                await Task.Delay(20);
                nReply = T6MsgCheck();
                nTimeout--;
            }
            while ((nReply == 0xff) && (nTimeout != 0)); // message not in yet, wait 20ms 8x

            if (nReply == 0x00)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the backup command to T6 + 1 and waits for a T6 status; as in touchCalibrate,
        /// only 0x00 counts as success.
        /// </summary>
        private async Task<bool> nvramPrgCtrl()
        {
            // backup config to nvram
            //
            g_T6Data[0] = NVRAMPrgCmd;
            // A 20 ms pause before the write, then 100 ms after it before polling, then up to 8
            // polls at 20 ms intervals.
            await Task.Delay(20);
            byte nReply = 0x00;
            // A failed write shows a box but still polls, so the returned value comes from the
            // status alone.
            bool success = await writeMxtCtrl(g_T6Address + BackupNVRAMOffset, g_T6Data, g_oneCount);
            if (!success)
            {
                MessageBox.Show("nvramPrgCtrl", "Profile NVRAM Backup failed", MessageBoxButton.OK);
            }
            await Task.Delay(100);

            // get message and make sure backup is zero status ok
            //
            int nTimeout = 8;
            do
            {
                await Task.Delay(20);
                nReply = T6MsgCheck();
                nTimeout--;
            }
            while ((nReply == 0xff) && (nTimeout != 0)); // message not in yet, wait 20ms 8x

            if (nReply == 0x00)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Writes the soft-reset command to the T6 base register and waits 300 ms before returning
        /// true. Unlike the other commands, it does not wait for a T6 status.
        /// </summary>
        private async Task<bool> resetTouchCtrl()
        {
            try
            {
                // write softreset to authritative
                //
                g_T6Data[0] = SoftRESETCmd;

                bool success = await writeMxtCtrl(g_T6Address, g_T6Data, g_oneCount);
                if (!success)
                {
                    MessageBox.Show("resetTouchCtrl", "Soft Reset Cmd Failed", MessageBoxButton.OK);
                    return false;
                }

                // manage bootloader and controller task lockups
                await Task.Delay(300);

                // Success here means only that the write completed and the delay passed.
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception Occurred writing reset cmd {0},{1}", ex.Message, ex.StackTrace.ToString());
                return false;
            }
        }

        // 
        // From the command line launch utilize one of several targeted commands
        //
        private async Task OnCmdLatest(object sender, RoutedEventArgs e)
        {
            // Re-applies the newest file of the device's own type when its name differs; button
            // and header colours change here without checking g_cmdLineSilent.
            if (string.Equals(g_profileType, "FST"))
            {
                if (!string.Equals(g_pelneroProfileFileName, g_fstConfigFileName))
                {
                    Button1.Background = new SolidColorBrush(g_verMismatchColor);
                    HeaderText.Foreground = new SolidColorBrush(g_verMismatchColor);
                    await UpdateFingerStylusProfile();
                    g_pelneroProfileFileName = g_fstConfigFileName;
                }
            }
            else if (string.Equals(g_profileType, "FIN"))
            {
                if (!string.Equals(g_pelneroProfileFileName, g_finConfigFileName))
                {
                    Button2.Background = new SolidColorBrush(g_verMismatchColor);
                    HeaderText.Foreground = new SolidColorBrush(g_verMismatchColor);
                    await UpdateFingerProfile();
                    g_pelneroProfileFileName = g_finConfigFileName;
                }
            }
            else if (string.Equals(g_profileType, "STY"))
            {
                if (!string.Equals(g_pelneroProfileFileName, g_styConfigFileName))
                {
                    Button3.Background = new SolidColorBrush(g_verMismatchColor);
                    HeaderText.Foreground = new SolidColorBrush(g_verMismatchColor);
                    await UpdateStylusProfile();
                    g_pelneroProfileFileName = g_styConfigFileName;
                }
            }
            else if (string.Equals(g_profileType, "WET"))
            {
                if (!string.Equals(g_pelneroProfileFileName, g_wetConfigFileName))
                {
                    Button4.Background = new SolidColorBrush(g_verMismatchColor);
                    HeaderText.Foreground = new SolidColorBrush(g_verMismatchColor);
                    await UpdateWetProfile();
                    g_pelneroProfileFileName = g_wetConfigFileName;
                }
            }
            else if (string.Equals(g_profileType, "GLV"))
            {
                if (!string.Equals(g_pelneroProfileFileName, g_gloveConfigFileName))
                {
                    Button5.Background = new SolidColorBrush(g_verMismatchColor);
                    HeaderText.Foreground = new SolidColorBrush(g_verMismatchColor);
                    await UpdateGloveProfile();
                    g_pelneroProfileFileName = g_gloveConfigFileName;
                }
            }
        }

        // 
        // From the command line launch utilize one of several targeted commands
        //
        private async Task OnCmdIDInfo(object sender, RoutedEventArgs e)
        {
            
            // From M2TP-FST-v00.nnn this gives 00.nnn, then 00 for the manufacturer number and nnn
            // for the profile version, so idInfo reads 'FST 00 nnn'.
            string verNumbers = g_pelneroVerStr.Remove (0, 10);
            string manTypeNumber = verNumbers.Remove (2, 4);
            string profileVerNumber = g_pelneroVerStr.Remove (0, 13);
            string idInfo = g_profileType + " " +  manTypeNumber + " " + profileVerNumber;
            
            RegistryKey baseKey;
            try
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64);
                }
                else
                {
                    baseKey = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32);
                }

                // CreateSubKey opens the key if it exists or creates it, under the current user in
                // the view that matches the OS bitness.
                RegistryKey velvizaKey = baseKey.CreateSubKey(@"Software\Velviza Systems", RegistryKeyPermissionCheck.ReadWriteSubTree);

                // Deleting and recreating the Touch key clears any values left from an earlier
                // run; false means a missing key is not an error.
                velvizaKey.DeleteSubKey("Touch" , false);
                
                RegistryKey newTouchKey = velvizaKey.CreateSubKey("Touch");
            
                // subsequent writes to these props should change the UI
                newTouchKey.SetValue("IDInfo", idInfo);
                
                newTouchKey.Close();
                
                velvizaKey.Close();
                
                baseKey.Close();

            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception Occurred enabling touch: {0},{1}", ex.Message, ex.StackTrace.ToString());
            }
            
            // The close is queued whatever the open/close keyword, so the idinfo action always
            // ends the app.
            await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
               CloseAppCmdLineMode();
            }));
        }

        /// <summary>
        /// Returns the last T6 status that arrived since the previous check, plus one if it is
        /// non-zero, or 0xFF if nothing arrived. It then empties the store, so each status is
        /// consumed once and is not tied to the command that triggered it.
        /// </summary>
        private byte T6MsgCheck()
        {
            byte status = 0;
 
            if (g_T6MsgGate == true)
            {
                int tmpCnt = g_T6MsgCnt;
 
                // The gate being set guarantees at least one stored status, so tmpCnt - 1 is a
                // valid index.
                status = g_T6MsgStatus[tmpCnt - 1];
                
                // A non-zero status is shifted by one, for example 0x10 becomes 0x11; callers test
                // only for 0x00 (success) and 0xFF (nothing yet).
                if (status != 0)
                    status = (byte)(status + 1);

                g_T6MsgCnt = 0;
                g_T6MsgGate = false;

                // Clears all 64 slots so the next command starts with an empty store.
                Array.Clear(g_T6MsgStatus, 0, g_T6MsgStatus.Length);

                return(status);
            }
            else
            {
                // Sentinel meaning no status yet; the polling loops retry while they see it.
                return 0xff;
            }

        }
        /// <summary>
        /// Used through the dispatcher so the close runs after the current awaited work has
        /// returned.
        /// </summary>
        private void CloseAppCmdLineMode()
        {
          this.Close();
        }


        private bool touchUpAndRunning()
        {
            return false;
        }

        private static void EnableTouch(bool enable)
        {
            return;
        }

        /// <summary>
        /// Losing the device ends the app at once, after a message.
        /// </summary>
        private void rawHideDll_DeviceDetached(object sender, EventArgs e)
        {
            MessageBox.Show(g_noTouchCtrl, "rawhidedll", MessageBoxButton.OK);
            this.Close();
        }

        /// <summary>
        /// The handlers below only show error boxes; results are taken by the one-shot handlers in
        /// the awaiting helpers.
        /// </summary>
        private void rawHideDll_EnableI2CCompleted(object sender, EnableI2CCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                // Error calling DLL
                MessageBox.Show("EnableI2CCompleted Error Code=" + e.Error, "rawhidedll", MessageBoxButton.OK);
            }
        }

        private void rawHideDll_EnableMessagesCompleted(object sender, EnableMessagesCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show("EnableMessagesCompleted Error Code=" + e.Error, "rawhidedll", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Stores the status byte of each message from the T6 report ID; other report IDs are
        /// ignored. The gate is dropped while the slot and count change and raised again
        /// afterwards.
        /// </summary>
        private void rawHideDll_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            g_msgBuffer = e.GetData();
            if (g_msgBuffer[0] == g_T6ReportID)
            {
                g_T6MsgGate = false;
                g_T6MsgStatus[g_T6MsgCnt] = g_msgBuffer[1];
                g_T6MsgCnt++;
                g_T6MsgGate = true;
            }
        }

        private void rawHideDll_ReadMemoryCompleted(object sender, ReadMemoryCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show("ReadMemoryFailed Error Code=" + e.Error, "rawhidedll", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// A scan error closes the window; the awaiting findTouchCtrl still gets its own arguments
        /// through the one-shot handler.
        /// </summary>
        public void rawHideDll_ScanForDeviceCompleted(object sender, ScanForDeviceCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show(g_noTouchCtrl, "rawhidedll", MessageBoxButton.OK);
                this.Close();
            }
        }

        private void rawHideDll_ScanForI2CAddressCompleted(object sender, ScanForI2CAddressCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show("ScanForI2CAddressCompleted", "rawhidedll", MessageBoxButton.OK);
            }
        }

        private void rawHideDll_WritePacketCompleted(object sender, WritePacketCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show("WritePacketCompleted", "rawhidedll", MessageBoxButton.OK);
            }
        }

        private void rawHideDll_WriteMemoryCompleted(object sender, WriteMemoryCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show("WriteMemoryCompleted", "rawhidedll", MessageBoxButton.OK);
            }
        }

        private void rawHideDll_WriteResetCompleted(object sender, WriteResetCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show("WriteResetCompleted", "rawhidedll", MessageBoxButton.OK);
            }
        }
    };
}
