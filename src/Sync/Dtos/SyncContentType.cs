/*
 * Defines the versioned media types for the sync API, versions 1 through 12. Each version carries
 * five type strings: server id, down, up, document and block. It also maps any such string back to
 * its version number. The instances are built once as static fields, and the reverse lookup table
 * is built from them afterwards. Unknown strings and the generic types fall back to version 1.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Libronix.Utility;

namespace Lorvinix.SermonWriterApi.Client.Sync.Dtos
{
	[SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Code is generated.")]
	[SuppressMessage("Sonar", "S2385:Subclasses should not expose members with the same name", Justification = "Code is generated.")]
	[SuppressMessage("Microsoft.Maintainability", "CA1506:Avoid excessive class coupling", Justification = "Code is generated.")]
	[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Code is generated.")]
	[SuppressMessage("Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Code is generated.")]
	public sealed class SyncContentType
	{
		/// <summary>
		/// Builds a new array on every call, newest first, so callers can change their copy without
		/// affecting later calls.
		/// </summary>
		public static IReadOnlyList<SyncContentType> All
		{
			get { return new[] { V12, V11, V10, V9, V8, V7, V6, V5, V4, V3, V2, V1 }; }
		}
		public static SyncContentType Current
		{
			get { return V12; }
		}

		/// <summary>
		/// Static initializers run in textual order, so these fields must stay above
		/// s_apiVersionMappings. Otherwise All would contain nulls while the lookup table is being
		/// built, and reading ApiVersion would throw.
		/// </summary>
		public static readonly SyncContentType V12 = CreateApiVersion(12);
		public static readonly SyncContentType V11 = CreateApiVersion(11);
		public static readonly SyncContentType V10 = CreateApiVersion(10);
		public static readonly SyncContentType V9 = CreateApiVersion(9);
		public static readonly SyncContentType V8 = CreateApiVersion(8);
		public static readonly SyncContentType V7 = CreateApiVersion(7);
		public static readonly SyncContentType V6 = CreateApiVersion(6);
		public static readonly SyncContentType V5 = CreateApiVersion(5);
		public static readonly SyncContentType V4 = CreateApiVersion(4);
		public static readonly SyncContentType V3 = CreateApiVersion(3);
		public static readonly SyncContentType V2 = CreateApiVersion(2);
		public static readonly SyncContentType V1 = CreateApiVersion(1);

		public int ApiVersion { get; }
		public string ServerId { get; }
		public string Down { get; }
		public string Up { get; }
		public string DocumentHeading { get; }
		public string Block { get; }

		/// <summary>
		/// Looks the string up in the table with the default case-sensitive ordinal comparison. A
		/// type that differs only in letter case, or any unknown type, returns 1 instead of
		/// failing.
		/// </summary>
		public static int MapToApiVersion(string contentType)
		{
			int apiVersion;
			if (!s_apiVersionMappings.TryGetValue(contentType, out apiVersion))
			{
				return V1.ApiVersion;
			}
			return apiVersion;
		}

		private SyncContentType(int apiVersion, string serverId, string down, string up, string documentHeading,
			string block)
		{
			ApiVersion = apiVersion;
			ServerId = serverId;
			Down = down;
			Up = up;
			DocumentHeading = documentHeading;
			Block = block;
		}

		private static SyncContentType CreateApiVersion(int apiVersion)
		{
			// For example, 12 gives "v12.", so Down ends in "v12.down+json". Version 1 gets no
			// segment, so its Down ends in just "down+json".
			string versionString = (apiVersion == 1) ? "" : StringUtility.FormatInvariant("v{0}.", apiVersion);
			string prefix = $"application/vnd.lorvinix.sync.sermonwriter.{versionString}";
			return new SyncContentType(apiVersion, prefix + "serverid+json", prefix + "down+json", prefix + "up+json",
				prefix + "document+json", prefix + "block+json");
		}

		private static Dictionary<string, int> CreateApiVersionMappings()
		{
			var mappings = new Dictionary<string, int>
			{
				{ "*/*", V1.ApiVersion },
				{ "application/json", V1.ApiVersion },
			};
			foreach (SyncContentType contentType in All)
			{
				int apiVersion = contentType.ApiVersion;
				mappings[contentType.ServerId] = apiVersion;
				mappings[contentType.Down] = apiVersion;
				mappings[contentType.Up] = apiVersion;
				mappings[contentType.DocumentHeading] = apiVersion;
				mappings[contentType.Block] = apiVersion;
			}
			return mappings;
		}

		/// <summary>
		/// Declared last so that V1 through V12 already exist when the table is built. It is
		/// wrapped read-only after that.
		/// </summary>
		private static readonly ReadOnlyDictionary<string, int> s_apiVersionMappings = CreateApiVersionMappings().AsReadOnly();
	}
}
