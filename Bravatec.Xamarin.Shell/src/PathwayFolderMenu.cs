using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The folder tiles of one pathway group, as the group menu opens them: the generic folder view
    /// of the pathway open in PathwayMenu, over the group's folders under the given folder (its
    /// root folders when none is given).
    /// </summary>
    public class PathwayFolderMenu : PathwayGenericFolder
    {
        #region Constructor

        /// <summary>
        /// The folders of pg under pf (the root folders of pg when pf is null).
        /// </summary>
        public PathwayFolderMenu(DataManager dataManager, List<string> l_ActionTypes, PathwayGroup pg, PathwayFolder pf)
            : base(dataManager, dataManager.p_CurrentPathway,
                   dataManager.l_PathwayFolders.Where(w => w.Pathway_Group_Id == pg.Pathway_Group_Id && w.Parent_Id == pf?.Id).ToList(),
                   new List<PathwayGroup> { pg }, l_ActionTypes)
        {
        }

        #endregion
    }
}
