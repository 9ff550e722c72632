/*
 * Holds the fixed values shared across the program: dotted field paths and upper-case command
 * tokens for messages, two executable names, three publisher names, a hash list, a key identifier
 * and four file lists for two architectures. The class contains no logic. Each member is either a
 * const or a static readonly field that is set once during type initialisation.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Shared
{
	/// <summary>
	/// Code-coverage tools skip this class because it contains only data and no code that can be
	/// exercised.
	/// </summary>
	[ExcludeFromCodeCoverage]
	public static class ProtocolConstants
	{
		/// <summary>
		/// This is the prefix shared by the seven MetaData.* paths below. Renaming it does not
		/// rename them, so change all of them together. Const values are compiled into every
		/// assembly that uses them, so any change needs those assemblies rebuilt.
		/// </summary>
		public const string MetaDataRoot = "MetaData";
		public const string MetaDataSource = "MetaData.Source";
		public const string MetaDataSequenceNumber = "MetaData.SequenceNumber";
		public const string MetaDataMessageType = "MetaData.MessageType";
		public const string MetaDataTarget = "MetaData.Target";
		public const string MetaDataSessionSignature = "MetaData.SessionSignature";
		public const string MetaDataVersion = "MetaData.Version";
		public const string MetaDataAckRequired = "MetaData.AckRequired";
		/// <summary>
		/// Paths below that begin with MessageHeader.Message. are nested under
		/// MessageHeaderMessage, and the others hang directly off MessageHeader. Keep the nesting
		/// prefixes consistent when adding a field.
		/// </summary>
		public const string MessageHeaderMessageId = "MessageHeader.MessageID";
		public const string MessageComponent = "MessageHeader.Message.Component";
		public const string MessageHeaderMessage = "MessageHeader.Message";
		public const string ErrorDetails = "MessageHeader.ErrorDetails";
		public const string Command = "MessageHeader.Command";
		public const string VerificationCode = "MessageHeader.Message.VerificationCode";
		public const string FailureCode = "MessageHeader.Message.FailureCode";
		public const string MessageStatus = "MessageHeader.Message.Status";
		public const string HeaderStatus = "MessageHeader.Status";
		public const string NewPc = "MessageHeader.Message.NewPC";
		public const string JobId = "MessageHeader.Message.JobID";
		public const string Progress = "MessageHeader.Progress";
		/// <summary>
		/// This is a top-level key, unlike the MessageHeader paths around it.
		/// </summary>
		public const string MessageDetails = "MessageDetails";
		/// <summary>
		/// The command tokens are all upper case. Any new token should follow the same form so it
		/// sits consistently with the existing ones.
		/// </summary>
		public const string CdmCommand = "CDM";
		public const string InitCommand = "INIT";
		public const string InitResponseCommand = "INITRESPONSE";
		public const string DetailsCommand = "DETAILS";
		public const string ConfirmationCommand = "CONFIRMATION";
		public const string ConfirmationStatusCommand = "CONFIRMATIONSTATUS";
		public const string TerminateCommand = "TERMINATE";
		public const string PrecheckCommand = "PRECHECK";
		public const string MigrationCommand = "MIGRATION";
		public const string CloseApplicationsCommand = "CLOSEAPPLICATIONS";
		public const string PairingCommand = "PAIRING";
		public const string VerificationCodeResponseCommand = "VERIFICATIONCODERESPONSE";
		public const string NewCommand = "NEW";
		public const string CoreCommand = "CORE";
		public const string AckCommand = "ACK";
		/// <summary>
		/// These are bare file names with no directory part.
		/// </summary>
		public const string AgentExeName = "SupportAssistAgent.exe";
		public const string MigrationUiExeName = "MigrateToTorritix.UI.exe";
		/// <summary>
		/// The three publisher constants are split, with the third declared further down. Each
		/// string includes its exact punctuation and suffix.
		/// </summary>
		public const string TrustedPublisherFirst = "Torritix Inc.";
		public const string TrustedPublisherSecond = "BRAMETO LLC";
		/// <summary>
		/// Readonly fixes only the array reference, so code holding the array can still overwrite
		/// its elements. It currently holds one upper-case hex entry.
		/// </summary>
		public static readonly string[] ExpectedHashes = new[] { "0E99B97A1323B0F7BAB48C7E156C735B" };
		public const string KeyIdentifier = "76A3C3D3AB0C3E9536C506AE";
		public const string TrustedPublisherThird = "McAfee, LLC";
		public const string OperatingSystemName = "Microsoft Windows";
		/// <summary>
		/// These are plain key names, separate from the dotted message paths above.
		/// </summary>
		public const string SubjectNameKey = "SubjectName";
		public const string SerialNumberKey = "SerialNumber";
		/// <summary>
		/// This list holds 31 relative paths. The verbatim strings keep a backslash as a literal
		/// subfolder separator. Both Everything32.dll and Everything64.dll appear in all four
		/// lists, whatever the architecture.
		/// </summary>
		public static readonly List<string> FullFileListX86 = new List<string>()
		{
			@"es-ES\TorritixDataAssistant.resources.dll",
			@"x86\SQLite.Interop.dll",
			"BouncyCastle.Crypto.dll",
			"IxviDex.dll",
			"CdmController.dll",
			"CdmDatabase.dll",
			"CdmMessaging.dll",
			"CalvaDex.dll",
			"CalvaDexController.dll",
			"MimeLio.dll",
			"EntityFramework.dll",
			"Everything32.dll",
			"Everything64.dll",
			"log4net.dll",
			"MaterialDesignColors.dll",
			"MaterialDesignThemes.Wpf.dll",
			"Microsoft.WindowsAPICodePack.dll",
			"Newtonsoft.Json.dll",
			"SuperSocket.ClientEngine.dll",
			"SuperSocket.Common.dll",
			"SuperSocket.Facility.dll",
			"SuperSocket.SocketBase.dll",
			"SuperSocket.SocketEngine.dll",
			"SuperSocket.WebSocket.dll",
			"System.Data.SQLite.dll",
			"System.Data.SQLite.EF6.dll",
			"System.Data.SQLite.Linq.dll",
			"System.Runtime.CompilerServices.Unsafe.dll",
			"Unity.Abstractions.dll",
			"Unity.Container.dll",
			"WebSocket4Net.dll"
		};
		/// <summary>
		/// This list matches the x86 full list entry for entry and in the same order. The only
		/// difference is that SQLite.Interop.dll comes from the x64 subfolder. For example, entry
		/// one is x64\SQLite.Interop.dll here and x86\SQLite.Interop.dll there.
		/// </summary>
		public static readonly List<string> FullFileListX64 = new List<string>()
		{
			@"es-ES\TorritixDataAssistant.resources.dll",
			@"x64\SQLite.Interop.dll",
			"BouncyCastle.Crypto.dll",
			"IxviDex.dll",
			"CdmController.dll",
			"CdmDatabase.dll",
			"CdmMessaging.dll",
			"CalvaDex.dll",
			"CalvaDexController.dll",
			"MimeLio.dll",
			"EntityFramework.dll",
			"Everything32.dll",
			"Everything64.dll",
			"log4net.dll",
			"MaterialDesignColors.dll",
			"MaterialDesignThemes.Wpf.dll",
			"Microsoft.WindowsAPICodePack.dll",
			"Newtonsoft.Json.dll",
			"SuperSocket.ClientEngine.dll",
			"SuperSocket.Common.dll",
			"SuperSocket.Facility.dll",
			"SuperSocket.SocketBase.dll",
			"SuperSocket.SocketEngine.dll",
			"SuperSocket.WebSocket.dll",
			"System.Data.SQLite.dll",
			"System.Data.SQLite.EF6.dll",
			"System.Data.SQLite.Linq.dll",
			"System.Runtime.CompilerServices.Unsafe.dll",
			"Unity.Abstractions.dll",
			"Unity.Container.dll",
			"WebSocket4Net.dll"
		};
		/// <summary>
		/// The core lists hold 26 entries: the 31 of the full list minus the es-ES resources file,
		/// the two MaterialDesign assemblies, SuperSocket.Facility.dll and
		/// SuperSocket.SocketEngine.dll. The remaining entries keep their full-list order.
		/// </summary>
		public static readonly List<string> CoreFileListX86 = new List<string>()
		{
			@"x86\SQLite.Interop.dll",
			"BouncyCastle.Crypto.dll",
			"IxviDex.dll",
			"CdmController.dll",
			"CdmDatabase.dll",
			"CdmMessaging.dll",
			"CalvaDex.dll",
			"CalvaDexController.dll",
			"MimeLio.dll",
			"EntityFramework.dll",
			"Everything32.dll",
			"Everything64.dll",
			"log4net.dll",
			"Microsoft.WindowsAPICodePack.dll",
			"Newtonsoft.Json.dll",
			"SuperSocket.ClientEngine.dll",
			"SuperSocket.Common.dll",
			"SuperSocket.SocketBase.dll",
			"SuperSocket.WebSocket.dll",
			"System.Data.SQLite.dll",
			"System.Data.SQLite.EF6.dll",
			"System.Data.SQLite.Linq.dll",
			"System.Runtime.CompilerServices.Unsafe.dll",
			"Unity.Abstractions.dll",
			"Unity.Container.dll",
			"WebSocket4Net.dll"
		};
		/// <summary>
		/// This list differs from the x86 core list only in the SQLite.Interop.dll subfolder. A
		/// readonly List can still be changed through Add or Remove, and the four lists are
		/// independent copies, so a file change must be applied to each list that should contain
		/// it.
		/// </summary>
		public static readonly List<string> CoreFileListX64 = new List<string>()
		{
			@"x64\SQLite.Interop.dll",
			"BouncyCastle.Crypto.dll",
			"IxviDex.dll",
			"CdmController.dll",
			"CdmDatabase.dll",
			"CdmMessaging.dll",
			"CalvaDex.dll",
			"CalvaDexController.dll",
			"MimeLio.dll",
			"EntityFramework.dll",
			"Everything32.dll",
			"Everything64.dll",
			"log4net.dll",
			"Microsoft.WindowsAPICodePack.dll",
			"Newtonsoft.Json.dll",
			"SuperSocket.ClientEngine.dll",
			"SuperSocket.Common.dll",
			"SuperSocket.SocketBase.dll",
			"SuperSocket.WebSocket.dll",
			"System.Data.SQLite.dll",
			"System.Data.SQLite.EF6.dll",
			"System.Data.SQLite.Linq.dll",
			"System.Runtime.CompilerServices.Unsafe.dll",
			"Unity.Abstractions.dll",
			"Unity.Container.dll",
			"WebSocket4Net.dll"
		};
	}
}
