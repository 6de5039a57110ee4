/*
 * Holds a serializable record of where a facility's background image sits and how it is shown,
 * packing three display options into the single metaFlags byte. The bool properties each read or
 * write one bit without touching the others. The download request and the cache read share one
 * cache key built from facilityID, so the request and GetTextureFromCache refer to the same cached
 * image.
 */
using System;
using Systems.Networking;
using UnityEngine;

namespace Data.Json
{
    [Serializable]
    public class UserFacilityBackground
    {
        [Flags]
        public enum MetaFlags : byte
        {
            ShowSafetyMargin = 1 << 0,
            ShowWalls = 1 << 1,
            CropToInterior = 1 << 2,
        }
        public uint facilityID;
        public uint version;
        public Vector3 position;
        public float rotation;
        public float scale;
        public byte metaFlags;

        /// <summary>
        /// Each setter clears its own bit, then ORs it back in if true. For example, metaFlags 6
        /// (walls and crop) with showSafetyMargin set true becomes 7.
        /// </summary>
        public bool showSafetyMargin { get { return (((MetaFlags)metaFlags).HasFlag(MetaFlags.ShowSafetyMargin)); } set { metaFlags &= (byte)~MetaFlags.ShowSafetyMargin; metaFlags |= (byte)(value ? 1 << 0 : 0); } }
        public bool showWalls { get { return (((MetaFlags)metaFlags).HasFlag(MetaFlags.ShowWalls)); } set { metaFlags &= (byte)~MetaFlags.ShowWalls; metaFlags |= (byte)(value ? 1 << 1 : 0); } }
        public bool cropToInterior { get { return (((MetaFlags)metaFlags).HasFlag(MetaFlags.CropToInterior)); } set { metaFlags &= (byte)~MetaFlags.CropToInterior; metaFlags |= (byte)(value ? 1 << 2 : 0); } }

        /// <summary>
        /// For example, facilityID 42 gives "facilities/42/Background.png".
        /// </summary>
        private string cachePath { get { return string.Format("facilities/{0}/Background.png", facilityID); } }

        public UserFacilityBackground() { }

        public UserFacilityBackground(UserFacilityBackground copy)
        {
            this.facilityID = copy.facilityID;
            this.version = copy.version;
            this.position = copy.position;
            this.rotation = copy.rotation;
            this.scale = copy.scale;
            this.metaFlags = copy.metaFlags;
        }

        public ImageDownloader.Request GetDownloadRequestData()
        {
            string url = WebConfig.webHostAPI + "getFacilityBackground.php";
            string cacheKey = cachePath;
            var reqData = new ModifyUserFacilityBackgroundRequest(facilityID, false);
            return new ImageDownloader.Request(url, cacheKey, (int)version, reqData);
        }

        //	Getters
        public Texture2D GetTextureFromCache()
        {
            byte[] bytes = Systems.AssetCache.GetAsset(cachePath);
            if (bytes != null)
            {
                // The 2x2 size is only a starting size; LoadImage resizes the texture to the
                // decoded image.
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                texture.LoadImage(bytes);
				texture.wrapMode = TextureWrapMode.Clamp;
                return texture;
            }
            // Returns null when nothing is cached under this facility's path.
            return null;
        }

    }
}
