/*
 * Saves a download list to an XML file in its own folder under the data folder and restores it
 * from that file. Loading runs a forward-only XmlTextReader, held in a field, through a chain of
 * helpers: the declaration, the root element, then each item or playlist element, so each helper
 * depends on where the previous one left the cursor. Entries in the Ready state end up only as
 * URLs in urls. Completed, Cancelled and Failed entries become DliItem objects in Items, and
 * playlists get their sub-items. Saving empties the folder and writes Items followed by the view
 * items before the current item, with each thumbnail saved beside the XML. urls is only created by
 * a load, so GetUrls and ConcatenateUrls need LoadItems to have run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using AlnoZa.Controls;
using AlnoZa.Utils;

namespace DliItemStorage
{
	/// <summary>
	/// Holds the in-memory list of restored items, the URLs of unfinished entries and the current
	/// item, plus the paths and reader used to move them to and from disk.
	/// </summary>
	internal class DliItemStore
	{
		/// <summary>
		/// SaveItems uses the current item to decide which view items get written.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public DliItem GetCurrentItem()
		{
			return this.currentItem;
		}

		/// <summary>
		/// Setting null makes SaveItems write every view item, not just those before a given one.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SetCurrentItem(DliItem item)
		{
			this.currentItem = item;
		}

		/// <summary>
		/// Only computes paths and keeps the view collection; no file is touched until LoadItems or
		/// SaveItems. ItemFolderName is used both as the subfolder name and as the stem of the XML
		/// file name.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public DliItemStore(DliView.DliItemCollection viewItems, string dataFolder)
		{
			// The logger is static, so the first instance creates it and every later instance
			// reuses it.
			if (DliItemStore.log == null)
			{
				DliItemStore.log = (ILogWriter)AlnoZa.AppFx.Logger.GetLogger(typeof(DliItemStore).Name);
			}
			this.viewItems = viewItems;
			this.itemFolder = Path.Combine(dataFolder, DliItemStore.ItemFolderName);
			this.itemsFilePath = Path.Combine(this.itemFolder, DliItemStore.ItemFolderName + qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(30374));
		}

		/// <summary>
		/// The read-only wrapper views the list that exists now; a later load assigns a new list,
		/// so an old wrapper keeps showing the earlier URLs.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public IList<string> GetUrls()
		{
			return this.urls.AsReadOnly();
		}

		/// <summary>
		/// Joins the URLs with a separator string and returns null when there are none. For ["a",
		/// "b"] the loop yields "a", then "a" + separator + "b". The separator is only added once
		/// text is non-empty, so an empty or null first URL adds nothing and produces no leading
		/// separator.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string ConcatenateUrls()
		{
			string text = null;
			foreach (string url in this.urls)
			{
				if (!string.IsNullOrEmpty(text))
				{
					text = text + qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(30386);
				}
				text = text + url;
			}
			return text;
		}

		/// <summary>
		/// Resets only the in-memory list and the current item; urls and the files on disk stay as
		/// they are.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ClearItems()
		{
			this.Items.Clear();
			this.SetCurrentItem(null);
		}

		/// <summary>
		/// Clears the folder that SaveItems fills with the XML file and thumbnails; Items and urls
		/// in memory are unaffected.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void EmptyItemFolder()
		{
			if (DliItemStore.log.IsInfoEnabled)
			{
				DliItemStore.log.Info(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(30394));
			}
			FileUtils.EmptyDirectory(this.itemFolder, (IList<string>)null);
		}

		/// <summary>
		/// The debug lines bracket the load. Parse errors are logged and absorbed inside
		/// LoadItemsFromFile rather than passed to the caller.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void LoadItems()
		{
			if (DliItemStore.log.IsDebugEnabled)
			{
				DliItemStore.log.Debug(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(30436));
			}
			this.LoadItemsFromFile();
			if (DliItemStore.log.IsDebugEnabled)
			{
				DliItemStore.log.Debug(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(30454));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoadItemsFromFile()
		{
			// A failure to open the file is logged here, not rethrown.
			try
			{
				this.reader = new XmlTextReader(this.itemsFilePath);
				// With DTDs prohibited, a file containing one makes reading throw XmlException,
				// which the handler below turns into an empty Items list.
				this.reader.DtdProcessing = DtdProcessing.Prohibit;
			}
			catch (Exception value)
			{
				if (DliItemStore.log.IsErrorEnabled)
				{
					DliItemStore.log.Error(string.Format(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(30472), value.Message));
				}
			}
			try
			{
				// Both collections are reset before parsing so a reload replaces earlier results
				// instead of adding to them.
				this.urls = new List<string>();
				this.Items.Clear();
				this.ReadXmlDeclaration();
				this.ReadStartElement((string)DliItemStore.RootElementName);
				this.ReadItems();
			}
			catch (XmlException value2)
			{
				if (DliItemStore.log.IsErrorEnabled)
				{
					DliItemStore.log.Error(string.Format(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(30630), value2.Message));
				}
				this.Items.Clear();
			}
			catch
			{
				if (DliItemStore.log.IsErrorEnabled)
				{
					DliItemStore.log.Error(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(30788));
				}
				this.Items.Clear();
			}
			finally
			{
				this.reader.Close();
			}
		}

		/// <summary>
		/// The very first node must be the XML declaration, so a file that starts with whitespace,
		/// a comment or the root element fails. SaveItems writes one through WriteStartDocument, so
		/// its files pass this check.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ReadXmlDeclaration()
		{
			this.reader.Read();
			if (this.reader.NodeType != XmlNodeType.XmlDeclaration)
			{
				throw new XmlException(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(30870));
			}
		}

		/// <summary>
		/// IsStartElement moves past whitespace and comments to the next content node before
		/// checking its name. The root's version attribute is not examined.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ReadStartElement(string name)
		{
			this.reader.Read();
			if (!this.reader.IsStartElement(name))
			{
				throw new XmlException(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(30932) + name);
			}
		}

		/// <summary>
		/// Walks every remaining node at any depth. Each start tag with a known name is treated as
		/// an entry whose kind attribute chooses how it is read. End tags with known names are
		/// ignored, the root's end tag sets rootClosed, and any other node type except comments and
		/// whitespace throws. DoEvents processes pending window messages after each node, which
		/// lets the UI run during a long load.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ReadItems()
		{
			bool rootClosed = false;
			while (this.reader.Read())
			{
				XmlNodeType xmlNodeType = this.reader.NodeType;
				if (xmlNodeType == XmlNodeType.Element)
				{
					if (!this.IsKnownElement(this.reader.Name))
					{
						throw new XmlException(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31002) + this.reader.Name);
					}
					int kind;
					// ParseInt yields 0 for a missing or non-numeric kind, so such an element is
					// read as a plain item.
					this.ParseInt(this.reader.GetAttribute((string)DliItemStore.KindAttributeName), out kind);
					this.ReadItem(kind);
				}
				else if (xmlNodeType == XmlNodeType.EndElement)
				{
					if (!this.IsKnownElement(this.reader.Name))
					{
						// The root name is not in the known list, so its end tag reaches this
						// branch; any other unknown end tag is an error.
						if (!this.reader.Name.Equals((string)DliItemStore.RootElementName))
						{
							throw new XmlException(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31056) + this.reader.Name);
						}
						rootClosed = true;
					}
				}
				else if (xmlNodeType != XmlNodeType.Comment && xmlNodeType != XmlNodeType.Whitespace)
				{
					throw new XmlException(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31106) + xmlNodeType.ToString());
				}
				System.Windows.Forms.Application.DoEvents();
			}
			// A file cut off before the root's end tag fails here even after entries were added;
			// the caller's handler then clears Items.
			if (!rootClosed)
			{
				throw new XmlException(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31152));
			}
		}

		/// <summary>
		/// The state attribute decides what happens to an entry. Ready keeps only the URL. If kind
		/// is above 0, the nested children are skipped so they are not picked up as top-level
		/// entries. Finished states build a DliItem: kind 0 reads the item's attributes, kind 1
		/// reads the playlist and its children, and any other kind gets only its URL and state.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ReadItem(int kind)
		{
			DliItem.ItemState state = this.ParseState(this.reader.GetAttribute((string)DliItemStore.StateAttributeName));
			if (state == DliItem.ItemState.Ready)
			{
				this.urls.Add(this.reader.GetAttribute((string)DliItemStore.UrlAttributeName));
				if (kind > 0)
				{
					this.SkipItem();
				}
				return;
			}
			// Any state other than the three finished ones is dropped without adding an item.
			if (state != DliItem.ItemState.Completed && state != DliItem.ItemState.Cancelled && state != DliItem.ItemState.Failed)
			{
				return;
			}
			DliItem dliItem = new DliItem(this.reader.GetAttribute((string)DliItemStore.UrlAttributeName));
			dliItem.State = state;
			if (kind == 0)
			{
				this.ReadItemAttributes(dliItem, false);
			}
			else if (kind == 1)
			{
				this.ReadPlaylist(dliItem);
			}
			this.Items.Add(dliItem);
		}

		/// <summary>
		/// Copies the entry's attributes onto the item, and a missing attribute yields null. The
		/// OutputFile attribute holds the thumbnail path written at save time; the downloaded
		/// file's path is in OutputFullFile. When belongsToPlaylist is true, the checked flag and
		/// the element's own state are also read.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ReadItemAttributes(DliItem item, bool belongsToPlaylist)
		{
			string title = this.reader.GetAttribute((string)DliItemStore.TitleAttributeName);
			string duration = this.reader.GetAttribute((string)DliItemStore.DurationAttributeName);
			string selectedFormat = this.reader.GetAttribute((string)DliItemStore.SelectedFormatAttributeName);
			string imagePath = this.reader.GetAttribute((string)DliItemStore.OutputFileAttributeName);
			string status = this.reader.GetAttribute((string)DliItemStore.StatusAttributeName);
			string outputFullFileName = this.reader.GetAttribute((string)DliItemStore.OutputFullFileAttributeName);
			string lastErrorMessage = this.reader.GetAttribute((string)DliItemStore.LastErrorMessageAttributeName);
			string estimatedSize = this.reader.GetAttribute((string)DliItemStore.EstimatedSizeAttributeName);
			ulong lastError = 0ul;
			item.Title = title;
			item.Duration = duration;
			item.SelectedFormat = selectedFormat;
			item.EstimatedSize = estimatedSize;
			try
			{
				// The error code is parsed before the image load in the same try, so a missing
				// thumbnail cannot skip it. A failed parse leaves 0.
				ulong.TryParse(this.reader.GetAttribute((string)DliItemStore.LastErrorAttributeName), out lastError);
				// The bytes are read first, so the image does not keep the thumbnail file open and
				// SaveItems can later empty the folder. Any failure, including a null path, leaves
				// Image unset.
				item.Image = System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(imagePath)));
			}
			catch (Exception)
			{
			}
			DliItemInfo itemInfo = new DliItemInfo();
			// Every restored item is marked as having its info detected.
			itemInfo.InfoDetectedSuccessfully = true;
			itemInfo.BelongsToPlaylist = belongsToPlaylist;
			itemInfo.OutputFullFileName = outputFullFileName;
			if (belongsToPlaylist)
			{
				int isChecked;
				this.ParseInt(this.reader.GetAttribute((string)DliItemStore.CheckedAttributeName), out isChecked);
				// Only a value that parses to 1 marks the sub-item checked. A missing or
				// non-numeric value parses to 0 and leaves it unchecked.
				item.Checked = (isChecked == 1);
				// Sub-items do not pass through ReadItem's state filter, so any state is accepted
				// here, and a missing one maps to Ready.
				item.State = this.ParseState(this.reader.GetAttribute((string)DliItemStore.StateAttributeName));
				item.Status = status;
			}
			else
			{
				item.Status = status;
			}
			itemInfo.LastError = lastError;
			itemInfo.LastErrorMessage = lastErrorMessage;
			item.UserData = itemInfo;
		}

		/// <summary>
		/// Reads the playlist's own attributes, then turns each known child start tag into a
		/// sub-item of the returned info, stopping at the playlist's end tag. Child end tags are
		/// ignored. If the file ends first, the loop just returns, and ReadItems then fails because
		/// the root never closed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ReadPlaylist(DliItem playlist)
		{
			DliItemInfo itemInfo = this.ReadPlaylistInfo(playlist);
			while (this.reader.Read())
			{
				XmlNodeType xmlNodeType = this.reader.NodeType;
				if (xmlNodeType == XmlNodeType.Element)
				{
					if (!this.IsKnownElement(this.reader.Name))
					{
						throw new XmlException(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31260) + this.reader.Name);
					}
					DliItem subItem = new DliItem(this.reader.GetAttribute(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31250)));
					this.ReadItemAttributes(subItem, true);
					itemInfo.AddSubItem(subItem);
				}
				else if (xmlNodeType == XmlNodeType.EndElement)
				{
					if (this.reader.Name == (string)DliItemStore.PlaylistElementName)
					{
						return;
					}
					if (this.reader.Name != (string)DliItemStore.ItemElementName)
					{
						throw new XmlException(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31314) + this.reader.Name);
					}
				}
				else if (xmlNodeType != XmlNodeType.Comment && xmlNodeType != XmlNodeType.Whitespace)
				{
					throw new XmlException(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31364) + xmlNodeType.ToString());
				}
				System.Windows.Forms.Application.DoEvents();
			}
		}

		/// <summary>
		/// Counts and the default format use TryParse, so a missing or bad value becomes 0. The
		/// image load comes last in the try so its failure cannot skip them. The OutputFullFile
		/// value serves as both the output folder and the output file name. The info is returned so
		/// ReadPlaylist can add the children to it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private DliItemInfo ReadPlaylistInfo(DliItem playlist)
		{
			string title = this.reader.GetAttribute((string)DliItemStore.TitleAttributeName);
			string imagePath = this.reader.GetAttribute((string)DliItemStore.OutputFileAttributeName);
			string status = this.reader.GetAttribute((string)DliItemStore.StatusAttributeName);
			string estimatedSize = this.reader.GetAttribute((string)DliItemStore.EstimatedSizeAttributeName);
			string duration = this.reader.GetAttribute((string)DliItemStore.DurationAttributeName);
			int videoCount = 0;
			int checkedVideoCount = 0;
			int defaultFormat = 0;
			string outputFullFileName = this.reader.GetAttribute((string)DliItemStore.OutputFullFileAttributeName);
			string selectedFormat = this.reader.GetAttribute((string)DliItemStore.SelectedFormatAttributeName);
			string lastErrorMessage = this.reader.GetAttribute((string)DliItemStore.LastErrorMessageAttributeName);
			ulong lastError = 0ul;
			try
			{
				ulong.TryParse(this.reader.GetAttribute((string)DliItemStore.LastErrorAttributeName), out lastError);
				int.TryParse(this.reader.GetAttribute((string)DliItemStore.VideoCountAttributeName), out videoCount);
				int.TryParse(this.reader.GetAttribute((string)DliItemStore.CheckedSubItemsAttributeName), out checkedVideoCount);
				int.TryParse(this.reader.GetAttribute((string)DliItemStore.DefaultFormatAttributeName), out defaultFormat);
				playlist.Image = System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(imagePath)));
			}
			catch (Exception)
			{
			}
			// Kind is set explicitly because DliItem's constructor receives only the URL.
			playlist.Kind = DliItem.ItemKind.Playlist;
			playlist.Title = title;
			playlist.VideoCount = videoCount;
			playlist.CheckedVideoCount = checkedVideoCount;
			playlist.Duration = duration;
			playlist.EstimatedSize = estimatedSize;
			playlist.SelectedFormat = selectedFormat;
			playlist.State = this.ParseState(this.reader.GetAttribute((string)DliItemStore.StateAttributeName));
			playlist.Status = status;
			DliItemInfo itemInfo = new DliItemInfo();
			itemInfo.InfoDetectedSuccessfully = true;
			itemInfo.BelongsToPlaylist = false;
			itemInfo.ItemsReadyToDownload = true;
			itemInfo.OutputFolder = outputFullFileName;
			itemInfo.OutputFullFileName = outputFullFileName;
			itemInfo.LastErrorMessage = lastErrorMessage;
			itemInfo.LastError = lastError;
			itemInfo.DefaultFormatForPlaylist = defaultFormat;
			playlist.UserData = itemInfo;
			return itemInfo;
		}

		/// <summary>
		/// Moves the cursor past the children of a Ready entry that has them. Child start tags must
		/// use the item element name and their end tags are ignored. The method returns at one
		/// specific closing tag name, and any other end tag or unexpected node type throws.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SkipItem()
		{
			while (this.reader.Read())
			{
				XmlNodeType xmlNodeType = this.reader.NodeType;
				if (xmlNodeType == XmlNodeType.Element)
				{
					if (this.reader.Name != (string)DliItemStore.ItemElementName)
					{
						throw new XmlException(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31410) + this.reader.Name);
					}
				}
				else if (xmlNodeType == XmlNodeType.EndElement)
				{
					if (this.reader.Name != (string)DliItemStore.ItemElementName)
					{
						if (this.reader.Name == qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31476))
						{
							return;
						}
						throw new XmlException(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31496) + this.reader.Name);
					}
				}
				else if (xmlNodeType != XmlNodeType.Comment && xmlNodeType != XmlNodeType.Whitespace)
				{
					throw new XmlException(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31562) + xmlNodeType.ToString());
				}
			}
		}

		/// <summary>
		/// Compares exactly, and case-sensitively, against the enum names that SaveItems writes
		/// through ToString. "Failed" maps to Failed, but "failed", null or any unknown text falls
		/// back to Ready, so a top-level entry with an unknown state is kept only as a URL.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private DliItem.ItemState ParseState(string value)
		{
			if (DliItem.ItemState.Ready.ToString().Equals(value))
			{
				return DliItem.ItemState.Ready;
			}
			if (DliItem.ItemState.Completed.ToString().Equals(value))
			{
				return DliItem.ItemState.Completed;
			}
			if (DliItem.ItemState.Failed.ToString().Equals(value))
			{
				return DliItem.ItemState.Failed;
			}
			if (DliItem.ItemState.Cancelled.ToString().Equals(value))
			{
				return DliItem.ItemState.Cancelled;
			}
			return DliItem.ItemState.Ready;
		}

		/// <summary>
		/// Rebuilds the seven-name list on every call and matches names exactly. The root name is
		/// not included, which is why ReadItems handles the root's end tag separately.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsKnownElement(string name)
		{
			string[] array = new string[7];
			array[0] = (string)DliItemStore.PlaylistElementName;
			array[1] = (string)DliItemStore.ProgressElementName;
			array[2] = (string)DliItemStore.ErrorElementName;
			array[3] = (string)DliItemStore.ImageElementName;
			array[4] = (string)DliItemStore.FormatElementName;
			array[5] = (string)DliItemStore.SubItemElementName;
			array[6] = (string)DliItemStore.ItemElementName;
			List<string> list = new List<string>(array);
			return list.IndexOf(name) != -1;
		}

		/// <summary>
		/// The -1 preset is always overwritten, because TryParse sets 0 on failure. For example,
		/// "1" gives 1 while "abc" or null give 0.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ParseInt(string value, out int result)
		{
			result = -1;
			try
			{
				int.TryParse(value, out result);
			}
			catch (Exception)
			{
				throw new XmlException(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31608) + value);
			}
		}

		/// <summary>
		/// The folder is emptied first, so the previous XML and thumbnails are gone before anything
		/// new is written. If the folder cannot be created, the method logs and returns, leaving no
		/// file.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SaveItems()
		{
			if (DliItemStore.log.IsInfoEnabled)
			{
				DliItemStore.log.Info(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31646));
			}
			FileUtils.EmptyDirectory(this.itemFolder, (IList<string>)null);
			try
			{
				Directory.CreateDirectory(this.itemFolder);
			}
			catch (Exception)
			{
				if (DliItemStore.log.IsErrorEnabled)
				{
					DliItemStore.log.Error(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31664) + this.itemFolder);
				}
				return;
			}
			try
			{
				// With a null encoding, XmlTextWriter writes UTF-8 and leaves the encoding out of
				// the declaration.
				using (XmlTextWriter writer = new XmlTextWriter(this.itemsFilePath, null))
				{
					// Produces the declaration that ReadXmlDeclaration requires on load.
					writer.WriteStartDocument();
					writer.WriteStartElement((string)DliItemStore.RootElementName);
					writer.WriteAttributeString((string)DliItemStore.VersionAttributeName, DliItemStore.CurrentVersion);
					// WriteItem leaves the element open when it returns true, so sub-items nest
					// inside it before it is closed. WriteFullEndElement always emits an explicit
					// closing tag. A false result means nothing was written, so nothing is closed.
					foreach (DliItem dliItem in this.Items)
					{
						if (this.WriteItem(writer, dliItem))
						{
							this.WriteSubItems(writer, dliItem);
							writer.WriteFullEndElement();
						}
					}
					// Starts just before the current item in the view, or at the last view item
					// when there is none, and walks back to index 0. With 5 view items and the
					// current item at index 3, indices 2, 1 and 0 are written; with no current
					// item, indices 4 down to 0. A current item missing from the view gives
					// IndexOf −1, a start of −2, and no writes.
					int start = (this.GetCurrentItem() != null) ? (this.viewItems.IndexOf(this.GetCurrentItem()) - 1) : (this.viewItems.Count - 1);
					for (int i = start; i >= 0; i--)
					{
						DliItem viewItem = this.viewItems[i];
						// View items already written from Items are skipped so no entry appears
						// twice.
						if (this.Items.Count <= 0 || this.Items.IndexOf(viewItem) < 0)
						{
							if (this.WriteItem(writer, viewItem))
							{
								this.WriteSubItems(writer, viewItem);
								writer.WriteFullEndElement();
							}
						}
					}
					// Closes the root element that ReadItems expects to see before the end of the
					// file.
					writer.WriteFullEndElement();
					writer.Flush();
				}
			}
			catch (Exception ex)
			{
				if (DliItemStore.log.IsErrorEnabled)
				{
					DliItemStore.log.Error(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31696) + ex.Message);
				}
			}
			if (DliItemStore.log.IsInfoEnabled)
			{
				DliItemStore.log.Info(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31756));
			}
		}

		/// <summary>
		/// Writes a child element for each sub-item of a multi-item that has item info and a
		/// non-null sub-item list. Sub-items still in the Opening state are saved as Cancelled with
		/// mostly empty fields. Others that have their own info get full attributes and a saved
		/// thumbnail, and sub-items without info are left out. Each child is closed here, unlike
		/// the parent.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void WriteSubItems(XmlTextWriter writer, DliItem item)
		{
			DliItemInfo itemInfo;
			if (!App.Presets.DownloadItemHelper.TryGetItemInfo(item, out itemInfo))
			{
				return;
			}
			if (!item.IsMultiItem || itemInfo.SubItems == null)
			{
				return;
			}
			foreach (DliItem subItem in itemInfo.SubItems)
			{
				DliItemInfo subItemInfo;
				if (subItem.State == DliItem.ItemState.Opening)
				{
					writer.WriteStartElement((string)DliItemStore.ItemElementName);
					writer.WriteAttributeString((string)DliItemStore.KindAttributeName, qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31774));
					writer.WriteAttributeString((string)DliItemStore.StateAttributeName, DliItem.ItemState.Cancelled.ToString());
					writer.WriteAttributeString((string)DliItemStore.UrlAttributeName, subItem.Url);
					writer.WriteAttributeString((string)DliItemStore.TitleAttributeName, subItem.Title);
					writer.WriteAttributeString((string)DliItemStore.DurationAttributeName, string.Empty);
					writer.WriteAttributeString((string)DliItemStore.SelectedFormatAttributeName, string.Empty);
					writer.WriteAttributeString((string)DliItemStore.OutputFileAttributeName, string.Empty);
					// For an Opening sub-item, the status records the current time in a fixed
					// format.
					writer.WriteAttributeString((string)DliItemStore.StatusAttributeName, DateTime.Now.ToString(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31780)));
					writer.WriteAttributeString((string)DliItemStore.OutputFullFileAttributeName, string.Empty);
					writer.WriteEndElement();
				}
				else if (App.Presets.DownloadItemHelper.TryGetItemInfo(subItem, out subItemInfo))
				{
					writer.WriteStartElement((string)DliItemStore.ItemElementName);
					writer.WriteAttributeString((string)DliItemStore.StateAttributeName, subItem.State.ToString());
					writer.WriteAttributeString((string)DliItemStore.UrlAttributeName, subItem.Url);
					writer.WriteAttributeString((string)DliItemStore.TitleAttributeName, subItem.Title);
					writer.WriteAttributeString((string)DliItemStore.DurationAttributeName, subItem.Duration);
					writer.WriteAttributeString((string)DliItemStore.SelectedFormatAttributeName, subItem.SelectedFormat);
					writer.WriteAttributeString((string)DliItemStore.EstimatedSizeAttributeName, subItem.EstimatedSize);
					// The thumbnail name is built from a file-safe form of the title and placed in
					// the item folder. A failed save, for example with a null Image, records an
					// empty path, and the loader then leaves Image unset.
					string fileName = string.Format(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31808), FileUtils.MakeSafeName(subItem.Title), qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31824));
					string path = Path.Combine(this.itemFolder, fileName);
					string imagePath = FileUtils.AppendIndexToFileName(path);
					try
					{
						subItem.Image.Save(imagePath);
						writer.WriteAttributeString((string)DliItemStore.OutputFileAttributeName, imagePath);
					}
					catch (Exception)
					{
						writer.WriteAttributeString((string)DliItemStore.OutputFileAttributeName, string.Empty);
					}
					writer.WriteAttributeString((string)DliItemStore.CheckedAttributeName, subItem.Checked ? qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31842) : qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31836));
					writer.WriteAttributeString((string)DliItemStore.StatusAttributeName, subItem.Status);
					writer.WriteAttributeString((string)DliItemStore.OutputFullFileAttributeName, subItemInfo.OutputFullFileName);
					// The error code and message are written only for Failed sub-items, and the
					// loader reads them back as 0 and null otherwise.
					if (subItem.State == DliItem.ItemState.Failed)
					{
						writer.WriteAttributeString((string)DliItemStore.LastErrorAttributeName, subItemInfo.LastError.ToString());
						writer.WriteAttributeString((string)DliItemStore.LastErrorMessageAttributeName, subItemInfo.LastErrorMessage);
					}
					writer.WriteEndElement();
				}
			}
		}

		/// <summary>
		/// Writes a start tag and its attributes and leaves it open, returning true; the caller
		/// adds sub-items and closes it. An Opening item is written without consulting item info.
		/// Any other item without item info returns false with nothing written.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool WriteItem(XmlTextWriter writer, DliItem item)
		{
			// An Opening item is saved as Ready, so the next load turns it into a URL in urls
			// instead of a DliItem.
			if (item.State == DliItem.ItemState.Opening)
			{
				writer.WriteStartElement((string)DliItemStore.ItemElementName);
				writer.WriteAttributeString((string)DliItemStore.KindAttributeName, qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31848));
				writer.WriteAttributeString((string)DliItemStore.StateAttributeName, DliItem.ItemState.Ready.ToString());
				writer.WriteAttributeString((string)DliItemStore.UrlAttributeName, item.Url);
				writer.WriteAttributeString((string)DliItemStore.TitleAttributeName, item.Title);
				writer.WriteAttributeString((string)DliItemStore.DurationAttributeName, item.Duration);
				writer.WriteAttributeString((string)DliItemStore.SelectedFormatAttributeName, item.SelectedFormat);
				writer.WriteAttributeString((string)DliItemStore.OutputFileAttributeName, string.Empty);
				writer.WriteAttributeString((string)DliItemStore.StatusAttributeName, string.Empty);
				writer.WriteAttributeString((string)DliItemStore.OutputFullFileAttributeName, string.Empty);
				return true;
			}
			DliItemInfo itemInfo;
			if (!App.Presets.DownloadItemHelper.TryGetItemInfo(item, out itemInfo))
			{
				return false;
			}
			// The element name and kind both follow IsMultiItem, but on load ReadItems picks the
			// read path by kind alone. The checked-sub-item count comes from the info's
			// CheckedSubItems list.
			writer.WriteStartElement(item.IsMultiItem ? (string)DliItemStore.PlaylistElementName : (string)DliItemStore.ItemElementName);
			writer.WriteAttributeString((string)DliItemStore.KindAttributeName, item.IsMultiItem ? qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31860) : qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31854));
			writer.WriteAttributeString((string)DliItemStore.StateAttributeName, item.State.ToString());
			writer.WriteAttributeString((string)DliItemStore.UrlAttributeName, item.Url);
			writer.WriteAttributeString((string)DliItemStore.TitleAttributeName, item.Title);
			writer.WriteAttributeString((string)DliItemStore.EstimatedSizeAttributeName, item.EstimatedSize);
			if (item.IsMultiItem)
			{
				writer.WriteAttributeString((string)DliItemStore.VideoCountAttributeName, item.VideoCount.ToString());
				writer.WriteAttributeString((string)DliItemStore.CheckedSubItemsAttributeName, itemInfo.CheckedSubItems.Count.ToString());
				writer.WriteAttributeString((string)DliItemStore.DurationAttributeName, item.Duration);
				writer.WriteAttributeString((string)DliItemStore.DefaultFormatAttributeName, itemInfo.DefaultFormatForPlaylist.ToString());
			}
			else
			{
				writer.WriteAttributeString((string)DliItemStore.DurationAttributeName, item.Duration);
				writer.WriteAttributeString((string)DliItemStore.SelectedFormatAttributeName, item.SelectedFormat);
			}
			// The thumbnail is saved into the item folder and its path is stored in OutputFile,
			// where ReadItemAttributes or ReadPlaylistInfo find it on load.
			try
			{
				string fileName = string.Format(qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31866), FileUtils.MakeSafeName(item.Title), qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31882));
				string path = Path.Combine(this.itemFolder, fileName);
				string imagePath = FileUtils.AppendIndexToFileName(path);
				item.Image.Save(imagePath);
				writer.WriteAttributeString((string)DliItemStore.OutputFileAttributeName, imagePath);
			}
			catch (Exception)
			{
				writer.WriteAttributeString((string)DliItemStore.OutputFileAttributeName, string.Empty);
			}
			writer.WriteAttributeString((string)DliItemStore.StatusAttributeName, item.Status);
			writer.WriteAttributeString((string)DliItemStore.OutputFullFileAttributeName, itemInfo.OutputFullFileName);
			// As with sub-items, error details are written only for Failed items.
			if (item.State == DliItem.ItemState.Failed)
			{
				writer.WriteAttributeString((string)DliItemStore.LastErrorAttributeName, itemInfo.LastError.ToString());
				writer.WriteAttributeString((string)DliItemStore.LastErrorMessageAttributeName, itemInfo.LastErrorMessage);
			}
			return true;
		}

		/// <summary>
		/// Sets every element and attribute name once, before first use. These names define the
		/// file format: changing one leaves older files failing IsKnownElement or returning null
		/// for the renamed attribute.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		static DliItemStore()
		{
			DliItemStore.RootElementName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31894);
			DliItemStore.VersionAttributeName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31912);
			DliItemStore.ItemElementName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31930);
			DliItemStore.PlaylistElementName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31944);
			DliItemStore.ProgressElementName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31964);
			DliItemStore.ErrorElementName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(31990);
			DliItemStore.ImageElementName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(32020);
			DliItemStore.FormatElementName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(32046);
			DliItemStore.SubItemElementName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(32062);
			DliItemStore.ThumbnailAttributeName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(32084);
			DliItemStore.VideoCountAttributeName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(32100);
			DliItemStore.CheckedSubItemsAttributeName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(32138);
			DliItemStore.EstimatedSizeAttributeName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(32178);
			DliItemStore.DefaultFormatAttributeName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(32208);
			DliItemStore.KindAttributeName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(32264);
			DliItemStore.StateAttributeName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(32276);
			DliItemStore.StatusAttributeName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(32290);
			DliItemStore.UrlAttributeName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(32306);
			DliItemStore.TitleAttributeName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(32316);
			DliItemStore.DurationAttributeName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(32330);
			DliItemStore.SelectedFormatAttributeName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(32350);
			DliItemStore.OutputFileAttributeName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(32366);
			DliItemStore.OutputFullFileAttributeName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(32388);
			DliItemStore.CheckedAttributeName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(32412);
			DliItemStore.LastErrorAttributeName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(32430);
			DliItemStore.LastErrorMessageAttributeName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(32452);
			DliItemStore.ItemFolderName = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(32480);
			DliItemStore.CurrentVersion = qik1Jb8Z9RfT3Hiinc.ufd1EK7Bfw23n3PuhM.lWWubckAhq(32498);
		}

		/// <summary>
		/// These names are typed as object and cast to string at each use.
		/// </summary>
		public static readonly object RootElementName;

		public static readonly object VersionAttributeName;

		public static readonly object ItemElementName;

		public static readonly object PlaylistElementName;

		public static readonly object ProgressElementName;

		public static readonly object ErrorElementName;

		public static readonly object ImageElementName;

		public static readonly object FormatElementName;

		public static readonly object SubItemElementName;

		public static readonly object ThumbnailAttributeName;

		public static readonly object VideoCountAttributeName;

		public static readonly object CheckedSubItemsAttributeName;

		public static readonly object EstimatedSizeAttributeName;

		public static readonly object DefaultFormatAttributeName;

		public static readonly object KindAttributeName;

		public static readonly object StateAttributeName;

		public static readonly object StatusAttributeName;

		public static readonly object UrlAttributeName;

		public static readonly object TitleAttributeName;

		public static readonly object DurationAttributeName;

		public static readonly object SelectedFormatAttributeName;

		public static readonly object OutputFileAttributeName;

		public static readonly object OutputFullFileAttributeName;

		public static readonly object CheckedAttributeName;

		public static readonly object LastErrorAttributeName;

		public static readonly object LastErrorMessageAttributeName;

		/// <summary>
		/// Restored finished items after a load; on save they are written before the view items.
		/// </summary>
		public List<DliItem> Items = new List<DliItem>();

		private static ILogWriter log;

		private static readonly string ItemFolderName;

		/// <summary>
		/// Written on the root element at save time and not compared on load.
		/// </summary>
		private static readonly string CurrentVersion;

		private string itemFolder;

		private string itemsFilePath;

		/// <summary>
		/// Shared cursor for all read helpers, each of which advances it from where the last one
		/// stopped, so their calling order matters.
		/// </summary>
		private XmlTextReader reader;

		/// <summary>
		/// Created by each load and filled with the URLs of Ready entries.
		/// </summary>
		private List<string> urls;

		/// <summary>
		/// Supplies the entries written after Items, in reverse order, up to the current item.
		/// </summary>
		private DliView.DliItemCollection viewItems;

		/// <summary>
		/// Marks the view position before which SaveItems writes view items.
		/// </summary>
		private DliItem currentItem;
	}
}
