/*
 * Holds configuration as an XML tree that is loaded from the file at construction, or started as
 * an empty Configuration root. Each full key becomes path parts: Group elements for every part but
 * the last, and a Property element for the last one, which holds either a Value or a ValueList
 * child. Reads and writes lock the in-memory document. Each set or remove then starts a background
 * Save. Save writes a snapshot to a .tmp file and moves it over the real file, and it merges
 * bursts of calls so that at most one save runs and one waits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Torritix.Obviria.FrameworkCore.IO;
using Torritix.Obviria.FrameworkCore;
using ini = Torritix.Obviria.FrameworkCore.IO.Path<Torritix.Obviria.FrameworkCore.IO.BackSlash>;
using Torritix.Obviria.FrameworkCore.Threading;

namespace Torritix.Obviria.Configuration.Storage
{
	public sealed class XmlFileStorage : ConfigStorage
	{
		/// <summary>
		/// ParseValue's switch treats results 0, 1 and 2 as TimeSpan, IntPtr and UIntPtr, in the
		/// order listed here; any other type falls to ConvertEx.ChangeType.
		/// </summary>
		private static readonly CaseMap<Type> _ValueTypeCaseMap =
			new CaseMap<Type>(
				typeof(TimeSpan),
				typeof(IntPtr),
				typeof(UIntPtr)
			);

		internal static bool IsSupportedType(Type argType) =>
			((argType.GetTypeInfo().IsPrimitive)
			|| (argType.GetTypeInfo().IsEnum)
			|| (argType == typeof(string))
			|| (argType == typeof(DateTime))
			|| (argType == typeof(TimeSpan)));

		private static object ParseValue<T>(
			XElement valueElement, Type valueType, ini path)
		{
			// An empty element, which is how CreateValueElement writes null, gives null content
			// rather than an empty string.
			string content = valueElement.IsEmpty ? null : valueElement.Value;
			switch (valueElement.Name.LocalName)
			{
				case "Value":
					switch (_ValueTypeCaseMap[valueType])
					{
						case 0:
							// stored "d.hh:mm:ss.fffffff" (7-digit second fraction)
							return TimeSpan.Parse(valueElement.Value);

						case 1:
							// The pointer size decides the parse width: 4 bytes parses the text as
							// int, 8 bytes as long.
							switch (IntPtr.Size)
							{
								case 4:
									return new IntPtr(int.Parse(valueElement.Value));
								case 8:
									return new IntPtr(long.Parse(valueElement.Value));
								default:
									throw new InvalidOperationException(
										$"Unexpected IntPtr.Size of {IntPtr.Size}"
									);
							}

						case 2:
							switch (UIntPtr.Size)
							{
								case 4:
									return new UIntPtr(uint.Parse(valueElement.Value));
								case 8:
									return new UIntPtr(ulong.Parse(valueElement.Value));
								default:
									throw new InvalidOperationException(
										$"Unexpected UIntPtr.Size of {UIntPtr.Size}"
									);
							}

						default:
							return ConvertEx.ChangeType(content, valueType);
					}
				// Array items and single values must both be Value elements; any other tag name
				// means the file does not match what this class writes.
				default:
					throw new StorageIntegrityException(
						$"Unexpected value tag name '{valueElement.Name.LocalName}' for '{path}' property"
					);
			}
		}

		internal static XElement CreateValueElement<T>(object argValue)
		{
			switch (argValue)
			{
				// Written as an empty element so that ParseValue reads it back as null content.
				case null:
					return new XElement(XName.Get("Value"));

				// For example, 1 day 2h 3m 4.5s is written as "1.02:03:04.5000000", which
				// TimeSpan.Parse reads back exactly.
				case TimeSpan value:
					// preserve second fraction using standard 7-digit seconds
					return new XElement(XName.Get("Value"), value.ToString(@"d\.hh\:mm\:ss\.fffffff"));

				// XElement falls back to ToString for pointer types, which writes the decimal
				// number that int, long, uint or ulong parsing expects.
				case IntPtr value:
					return new XElement(XName.Get("Value"), value);

				case UIntPtr value:
					return new XElement(XName.Get("Value"), value);

				default:
					return new XElement(XName.Get("Value"), argValue);
			}
		}

		/// <summary>
		/// The target file; it is only created by the first Save.
		/// </summary>
		private readonly string _FilePathName;
		private readonly string _TemporaryPathName;
		private readonly XDocument _Document;
		/// <summary>
		/// Counts Save calls past their yield; a value of at most 2 means one save is writing and
		/// one is waiting for the lock.
		/// </summary>
		private int _SaveCounter;
		private readonly LockAsync _SaveSync = new LockAsync();

		public XmlFileStorage(string filePathName)
		{
			if (filePathName is null)
				throw new ArgumentNullException(nameof(filePathName));
			if (filePathName == string.Empty)
				throw new ArgumentException("Path and name must not be empty", nameof(filePathName));

			_FilePathName = filePathName;
			_TemporaryPathName = filePathName + ".tmp";
			// A malformed existing file makes XDocument.Load throw here, so construction fails.
			if (File.Exists(filePathName))
				_Document = XDocument.Load(filePathName);
			else
				_Document = new XDocument(new XElement(XName.Get("Configuration")));
		}

		/// <inheritdoc />
		protected override bool CanStore<T>()
		{
			Type type = typeof(T);

			if (IsSupportedType(type))
				return true;

			// Only one level is accepted: int[] passes, while int[][] and int?[] fail because
			// their element types are not supported.
			if (type.IsArray &&
				type.HasElementType &&
				IsSupportedType(type.GetElementType()))
			{
				return true;
			}

			// Nullable<T> of a supported type, such as int? or DateTime?, is accepted; any other
			// generic type, such as List<int>, is rejected.
			if (type.GetTypeInfo().IsGenericType)
			{
				Type[] genericArguments;
				if (type.GetGenericTypeDefinition() == typeof(Nullable<>) &&
					(genericArguments = type.GetGenericArguments()).Length == 1 &&
					IsSupportedType(genericArguments[0]))
				{
					return true;
				}
			}

			return false;
		}

		/// <inheritdoc />
		protected override bool DoTryGetValue<T>(
			string fullKey, out T value)
		{
			ini path = new ini(fullKey);

			lock (_Document)
			{
				// With ensure false, a missing group or property yields null instead of being
				// created.
				XElement propertyElement = new PropertyElementFinder((string[]) path, ensure: false)
					.Execute(_Document.Root);
				if (propertyElement is null)
				{
					value = default(T);
					return false;
				}

				// DoSet leaves exactly one child under each property; SingleOrDefault throws if a
				// property holds more than one.
				XElement valueElement = propertyElement.Elements().SingleOrDefault();
				if (valueElement is null)
					throw new StorageIntegrityException(
						$"Unable to find value tag for '{path}' property"
					);

				Type type = typeof(T);

				switch (valueElement.Name.LocalName)
				{
					case "ValueList":
						if (!type.IsArray || !type.HasElementType)
							throw new StorageIntegrityException(
								$"Value type at '{path}' property is expected to be an array"
							);

						// DoSet writes a null array as a self-closing ValueList and an empty array
						// as an open-and-close one, so only null comes back as default(T).
						if (valueElement.IsEmpty)
						{
							value = default(T);
							return true;
						}

						// array
						List<XElement> itemElements = valueElement.Elements().ToList();
						Type itemType = type.GetElementType();
						Array arrayValue = Array.CreateInstance(itemType, itemElements.Count);
						int i = 0;

						foreach (XElement itemElement in itemElements)
							arrayValue.SetValue(
								ParseValue<T>(itemElement, itemType, path),
								i++
							);

						// The cast goes through object because Array cannot be cast to a type
						// parameter directly.
						value = (T) (object) arrayValue;

						break;

					default:
						value = (T) ParseValue<T>(valueElement, type, path);
						break;
				}

				return true;
			}
		}

		/// <summary>
		/// Walks or builds the path: every part but the last matches the first Group with that Name
		/// attribute, and the last matches a Property. For example, parts Ui, Window, Width lead to
		/// Configuration/Group Ui/Group Window/Property Width.
		/// </summary>
		private struct PropertyElementFinder
		{
			private readonly string[] _Path;
			private readonly int _LastIndex;
			private readonly bool _Ensure;

			public PropertyElementFinder(string[] path, bool ensure)
			{
				_Path = path;
				_LastIndex = path.Length - 1;
				_Ensure = ensure;
			}

			public XElement Execute(XElement root) => Execute(0, root);

			private XElement Execute(int index, XElement element)
			{
				string pathPart = _Path[index];

				XElement result;

				if (index < _LastIndex)
				{
					// group
					result = element
						.Elements(XName.Get("Group"))
						.FirstOrDefault(item => (string) item.Attribute(XName.Get("Name")) == pathPart);
					if (result != null)
						return Execute(index + 1, result);

					if (_Ensure)
					{
						result = new XElement(
							XName.Get("Group"),
							new XAttribute(XName.Get("Name"), pathPart)
						);
						element.Add(result);
						return Execute(index + 1, result);
					}
				}
				else
				{
					// property
					result = element
						.Elements(XName.Get("Property"))
						.FirstOrDefault(item => (string) item.Attribute(XName.Get("Name")) == pathPart);
					if (result != null)
						return result;

					if (_Ensure)
					{
						result = new XElement(
							XName.Get("Property"),
							new XAttribute(XName.Get("Name"), pathPart)
						);
						element.Add(result);
						return result;
					}
				}

				// Reached only when ensure is false and a group or the property is missing.
				return null;
			}
		}

		/// <inheritdoc />
		protected override void DoSet<T>(string fullKey, T value)
		{
			ini path = new ini(fullKey);

			lock (_Document)
			{
				// With ensure true, any missing groups and the property are created, so
				// propertyElement is never null here.
				XElement propertyElement = new PropertyElementFinder((string[]) path, ensure: true)
					.Execute(_Document.Root);

				if (typeof(T).IsArray)
				{
					// array
					XElement valueElement = new XElement(XName.Get("ValueList"));

					Array values = (Array) (object) value;

					// A null array leaves ValueList with no content, which DoTryGetValue reads
					// back as default(T).
					if (values != null)
					{
						foreach (object itemValue in values)
							valueElement.Add(CreateValueElement<T>(itemValue));

						// Gives a zero-length array explicit empty content, so the element is not
						// self-closing and reads back as an empty array rather than null.
						if (valueElement.IsEmpty)
							valueElement.SetValue(string.Empty);
					}

					// Old content is cleared first to keep the single-child rule that
					// DoTryGetValue relies on.
					propertyElement.RemoveNodes();
					propertyElement.Add(valueElement);
				}
				else
				{
					// single value
					propertyElement.RemoveNodes();
					propertyElement.Add(CreateValueElement<T>(value));
				}
			}

			// Runs after the lock is released; DoSet does not await the returned task.
			TaskEx.GoOn(Save());
		}

		/// <inheritdoc />
		protected override void DoRemove(string fullKey)
		{
			ini path = new ini(fullKey);

			lock (_Document)
			{
				XElement propertyElement = new PropertyElementFinder((string[]) path, ensure: false)
					.Execute(_Document.Root);
				// Only the property element goes; its Group ancestors stay in place even if they
				// are left empty.
				if (propertyElement != null)
					propertyElement.Remove();
			}

			TaskEx.GoOn(Save());
		}

		private async Task Save()
		{
			// Moves the rest of the method off the caller's thread, so DoSet and DoRemove return
			// before any file work.
			await ThreadPoolEx.Yield();

			// For example, a first call saves, a second waits for the lock, and a third returns at
			// once because the waiting save takes its snapshot later and so includes the third
			// change.
			if (Interlocked.Increment(ref _SaveCounter) <= 2)
			{
				using (
					await _SaveSync.EnterAsync()
					.ConfigureAwait(continueOnCapturedContext: false)
				)
				try
				{
					XDocument document;
					// Copied under the document lock so the file is written from a stable tree
					// while other threads keep editing the original.
					lock (_Document)
						document = new XDocument(_Document); // snapshot

					// FileMode.Create truncates any leftover temporary file from an earlier save.
					using (
						FileStream stream = File.Open(
							_TemporaryPathName,
							FileMode.Create,
							FileAccess.Write,
							FileShare.None)
					)
					{
						document.Save(stream);
					}

					// File.Delete does not throw when the file is missing; the delete is needed
					// because File.Move fails if the destination already exists.
					File.Delete(_FilePathName);
					File.Move(_TemporaryPathName, _FilePathName);
				}
				finally
				{
					// Decremented while the lock is still held, so a change made after the next
					// save's snapshot is never dropped.
					Interlocked.Decrement(ref _SaveCounter);
				}
			}
			else
			{
				Interlocked.Decrement(ref _SaveCounter);
			}
		}
	}
}
