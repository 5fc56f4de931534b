/*
 * Wraps server-sent SFS data objects that describe a status post, its author and its media and URL
 * entities, and reads each field from the raw object with a default when the key is absent.
 * TwitterStatus.UpdateObject builds the User wrapper and refills Entities, media entities first
 * and URL entities after. GetText applies each entity's Replace to the raw text in that order, and
 * GetFirstValidEntity returns the first entity whose IsValid holds. Media entities label their
 * sizes by array position, and CalcBestSize picks the size whose width is nearest a target;
 * GetRemoteResource then appends that size's name to the media URL.
 */
using System;
using System.Collections.Generic;
using TaldaRio.Extensions;
using Sfs2X.Entities.Data;
using UnityEngine;

namespace TaldaRio.Model.Twitter
{
	public class TwitterUser : SFSObjectWrapper<TwitterUser>
	{
		public TwitterUser(object obj) : base(obj)
		{
		}

		public long ID
		{
			get { return rawObj.GetLong("id", -1L); }
		}

		public string ScreenName
		{
			get { return rawObj.GetString("screenName", string.Empty); }
		}

		public string DisplayName
		{
			get { return "@" + ScreenName; }
		}

		public string ProfileImageURL
		{
			get { return rawObj.GetString("profileImageURL", string.Empty); }
		}
	}
	
	public class TwitterMediaSize : SFSObjectWrapper<TwitterMediaSize>
	{
		public enum TwitterMediaSizeType
		{
			thumb,
			small,
			medium,
			large,
		}

		public TwitterMediaSize(object obj) : base(obj)
		{
			// Medium is also the fallback GetSizeType uses; TwitterMediaEntity.UpdateObject
			// overwrites it by position only when the size count matches.
			Type = TwitterMediaSizeType.medium;
		}

		public int Width
		{
			get { return rawObj.GetInt("width", 0); }
		}

		public int Height
		{
			get { return rawObj.GetInt("height", 0); }
		}

		public int Resize
		{
			get { return rawObj.GetInt("resize", 0); }
		}

		public float AspectRation
		{
			// A zero height yields 0 instead of dividing by zero; 1200 by 600 gives 2.
			get { return Height > 0 ? (float)Width / Height : 0; }
		}

		public TwitterMediaSizeType Type { get; private set; }

		public void SetType(TwitterMediaSizeType type)
		{
			Type = type;
		}
	}

	public abstract class TwitterEntity<T> : SFSObjectWrapper<T>, ITwitterEntity where T : TwitterEntity<T>
	{
		public TwitterEntity(object obj) : base(obj)
		{
		}

		public string Text
		{
			get { return rawObj.GetString("text", string.Empty); }
		}

		public int Start
		{
			get { return rawObj.GetInt("start", 0); }
		}

		public int End
		{
			get { return rawObj.GetInt("end", 0); }
		}

		public virtual string Replace(string original)
		{
			// Every occurrence of the entity text is removed, so media links vanish from the
			// displayed status text.
			return original.Replace(Text, string.Empty);
		}

		public virtual bool IsValid()
		{
			return !string.IsNullOrEmpty(Text);
		}

		public virtual string GetRemoteResource()
		{
			return string.Empty;
		}
	}

	public class TwitterMediaEntity : TwitterEntity<TwitterMediaEntity>
	{
		public enum MediaEntityType
		{
			Photo,
			Video,
			Gif,
			Unknown
		}

		public MediaEntityType Type;

		public TwitterMediaEntity(object obj) : base(obj)
		{
		}

		public string Url
		{
			get { return rawObj.GetString("mediaURLHttps", string.Empty); }
		}

		public long ID
		{
			get { return rawObj.GetLong("id", -1L); }
		}

		public List<TwitterMediaSize> Sizes { get; private set; }

		public TwitterMediaSize BestSize { get; private set; }

		public override void UpdateObject()
		{
			base.UpdateObject();

			string type = rawObj.GetString("type", string.Empty);
			// Any type string other than the three listed becomes Unknown, which IsValid rejects.
			switch (type)
			{
				case "photo":
					Type = MediaEntityType.Photo;
					break;
				case "video":
					Type = MediaEntityType.Video;
					break;
				case "animated_gif":
					Type = MediaEntityType.Gif;
					break;
				default:
					Type = MediaEntityType.Unknown;
					break;
			}
			Sizes = SFSObjectWrapper<TwitterMediaSize>.CreateFromArray(rawObj.GetArray("sizes", new SFSArray()));
			// Labels apply only when the array length equals the length Utils.GetName reports for
			// the size enum; entry i then gets enum value i, so the third entry becomes medium.
			var sizeLength = Utils.GetName<TwitterMediaSize.TwitterMediaSizeType>().Length;
			if (Sizes.Count == sizeLength)
			{
				for (int i = 0; i < sizeLength; ++i)
				{
					Sizes[i].SetType((TwitterMediaSize.TwitterMediaSizeType)i);
				}
			}
			else
			{
				// On a mismatch every size keeps the medium type set in its constructor.
				PSLog.E().Invoke("TwitterMediaSize.TwitterMediaSizeType has different sizes as expected, adjust TwitterMediaSize.TwitterMediaSizeType to https://dev.twitter.com/overview/api/entities-in-twitter-objects#media");
			}
			
		}

		public override bool IsValid()
		{
			return base.IsValid() && Type == MediaEntityType.Photo;
		}

		public override string GetRemoteResource()
		{
			// This produces the URL, a colon and the size name, for example "...jpg:small", or
			// "medium" when CalcBestSize has not found a size.
			return string.Format("{0}:{1}", Url, GetSizeType());
		}

		public TwitterMediaSize.TwitterMediaSizeType GetSizeType()
		{
			return BestSize != null ? BestSize.Type : TwitterMediaSize.TwitterMediaSizeType.medium;
		}

		/// <summary>
		/// Sizes must already be filled by UpdateObject. With widths 150, 340, 600 and 1024 and a
		/// target of 400, the differences are 250, 60, 200 and 624, so 340 wins. Ties keep the
		/// earlier size, and an empty list leaves BestSize null and returns false.
		/// </summary>
		public bool CalcBestSize(float width)
		{
			TwitterMediaSize closestSize = null;
			float closestDiff = int.MaxValue;
			foreach (var size in Sizes)
			{
				float diff = Mathf.Abs(width - size.Width);
				if (closestSize == null || diff < closestDiff)
				{
					closestSize = size;
					closestDiff = diff;
				}
			}
			BestSize = closestSize;
			return BestSize != null;
		}
	}

	public class TwitterURLEntity : TwitterEntity<TwitterURLEntity>
	{
		public enum URLEntityType
		{
			Image,
			Unknown
		}

		public URLEntityType Type;

		public TwitterURLEntity(object obj) : base(obj)
		{
		}

		public string Url
		{
			get { return rawObj.GetString("expandedURL", string.Empty); }
		}

		public string DisplayUrl
		{
			get
			{
				string displayUrl = rawObj.GetString("displayURL", string.Empty);
				// The text gets a trailing "..." when the shown URL differs from the expanded one,
				// which marks it as shortened.
				return displayUrl != Url ? string.Format("{0}...", displayUrl) : displayUrl;
			}
		}

		public override void UpdateObject()
		{
			base.UpdateObject();

			// The suffixes are matched case-insensitively, so ".PNG" also counts as an image.
			if (Url.EndsWith(new string[] { ".jpg", ".png" }, StringComparison.OrdinalIgnoreCase))
			{
				Type = URLEntityType.Image;
			}
			else
			{
				Type = URLEntityType.Unknown;
			}
		}

		public override string Replace(string original)
		{
			// The raw link text in the status is swapped for the readable display URL.
			return original.Replace(Text, DisplayUrl);
		}

		public override bool IsValid()
		{
			return base.IsValid() && Type == URLEntityType.Image;
		}

		public override string GetRemoteResource()
		{
			return Url;
		}
	}

	public class TwitterStatus : SFSObjectWrapper<TwitterStatus>
	{
		public TwitterStatus(object obj) : base(obj)
		{
		}

		public TwitterUser User;
		public List<ITwitterEntity> Entities = new List<ITwitterEntity>();

		public long ID
		{
			get { return rawObj.GetLong("id", -1L); }
		}

		public string RawText
		{
			get { return rawObj.GetString("text", string.Empty); }
		}

		public bool IsValid
		{
			// The status is valid only if it is a reply, with the status id, the user id and the
			// screen name all present.
			get { return rawObj.GetLong("inReplyToStatusId", -1L) != -1 && rawObj.GetLong("inReplyToUserId", -1L) != -1 && !string.IsNullOrEmpty(rawObj.GetString("inReplyToScreenName", string.Empty)); }
		}

		public override void UpdateObject()
		{
			base.UpdateObject();

			User = SFSObjectWrapper<TwitterUser>.CreateOrNull(rawObj.GetObject("user", new SFSObject()));

			// Clearing first stops a repeated update from duplicating entities.
			Entities.Clear();
			// The order matters: media entities come before URL entities for both GetText and
			// GetFirstValidEntity.
			Entities.AddRange(SFSObjectWrapper<TwitterMediaEntity>.CreateFromArray(rawObj.GetArray("mediaEntities", new SFSArray())).ToArray());
			Entities.AddRange(SFSObjectWrapper<TwitterURLEntity>.CreateFromArray(rawObj.GetArray("urlEntities", new SFSArray())).ToArray());
		}

		public string GetText()
		{
			string text = RawText;
			foreach (var item in Entities)
			{
				text = item.Replace(text);
			}
			// Trimming drops the whitespace left where stripped media links stood.
			return text.Trim();
		}

		public ITwitterEntity GetFirstValidEntity()
		{
			foreach (var item in Entities)
			{
				if (item.IsValid())
				{
					return item;
				}
			}
			return null;
		}

		public string GetStatusURL()
		{
			// This reads User.ScreenName, so User must be set by UpdateObject first.
			return string.Format("https://twitter.com/{0}/status/{1}", User.ScreenName, ID);
		}

		public void OpenInBrowser()
		{
			Utils.OpenInWebView(GetStatusURL(), false, true, true);
		}
	}
}
