/*
 * Holds the application's locally kept settings: the last target path, two tool paths, and export
 * options for visual style, detail level, grouping level and enabled features. The constructor
 * sets starting values, and Clone returns an independent copy whose feature list can change
 * without touching the original.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RenreVia.Config
{
    /// <summary>
    /// 应用程序配置
    /// </summary>
    [Serializable]
    public class AppLocalConfig
    {

        public string LastTargetPath { get; set; }

        public string CreatePropDbToolsPath { get; set; }
        public string CreateThumbnailToolsPath { get; set; }


        /// <summary>
        /// 视觉效果
        /// </summary>
        public string VisualStyle { get; set; }

        /// <summary>
        /// 详细程度
        /// </summary>
        public int LevelOfDetail { get; set; }

        /// <summary>
        /// 构件合并
        /// </summary>
        public int GroupingByLevel { get; set; }

        /// <summary>
        /// 功能项
        /// </summary>
        public List<Bimangle.ForgeEngine.Common.Formats.Svf.Revit.FeatureType> Features { get; set; }

        public AppLocalConfig()
        {
            // LastTargetPath starts as an empty string, while both tool paths are left null.
            this.LastTargetPath = string.Empty;

            this.VisualStyle = null;
            this.LevelOfDetail = -1;
            this.GroupingByLevel = 1;
            this.Features = new List<Bimangle.ForgeEngine.Common.Formats.Svf.Revit.FeatureType>();
        }

        public AppLocalConfig Clone()
        {
            // Strings can be shared because they are immutable; Features is copied with ToList,
            // and a null list becomes an empty one, so each clone owns a non-null list.
            return new AppLocalConfig()
            {
                LastTargetPath = this.LastTargetPath,
                CreatePropDbToolsPath = this.CreatePropDbToolsPath,
                CreateThumbnailToolsPath = this.CreateThumbnailToolsPath,

                VisualStyle = this.VisualStyle,
                LevelOfDetail = this.LevelOfDetail,
                GroupingByLevel = this.GroupingByLevel,
                Features = (this.Features?.ToList() ?? new List<Bimangle.ForgeEngine.Common.Formats.Svf.Revit.FeatureType>())
            };
        }
    }
}
