/*
 * Shows a congratulations page once every tracked item of the current pathway group is complete,
 * builds the tappable bookshelf list of resource or category rows, and opens a tapped row.
 * DrawBookshelf clears and refills sl_List from one of three item sources. It ticks rows whose id
 * appears in the viewed list and wires each row's tap to OpenResourceItem. OpenResourceItem starts
 * asynchronous server calls whose callbacks open the resource, ask for a storage URL handled by
 * GetAzureStorageUrlCompleted, or load a category through GetResourcesByCategoryCompleted.
 * CongratsPage reads l_ItemsComplete and l_CompletePathwayGroups, and adds to the latter only
 * after the server returns an id.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;


namespace Bravatec.Xamarin.Shell
{
    public partial class PathwayAction : MenuContainerPage
    {
        private void CongratsPage()
        {
            if (DataManager.Options.ShowCongratsPathway)
            {
                // Skips the group if a completion link for it is already cached. The Count > 0
                // test matters because with no items the equality on the next line would be 0 == 0
                // and congratulate an empty group.
                if (DataManager.l_CompletePathwayGroups.Count(c => c.Object_Id == pg_PathwayGroup.Pathway_Group_Id) == 0 && l_ItemsComplete.Count > 0)
                {
                    // True only when every item is complete: with 5 items of which 4 are complete,
                    // 5 != 4 and nothing happens.
                    if (l_ItemsComplete.Count == l_ItemsComplete.Count(c => c.ItemComplete))
                    {
                        // When MultiId is 34147 or there is no current pathway, the folder-based
                        // message in the else branch is used instead and no link is created.
                        if (DataManager.MultiUser.MultiId != 34147 && DataManager.p_CurrentPathway != null)
                        {
                            // The message names only the pathway when the group shares its
                            // description, otherwise both: group "Induction" in pathway "Sales"
                            // gives "Induction phase of the Sales pathway!". The push is not
                            // awaited, so the link below is created while the page appears.
                            Application.Current.MainPage.Navigation.PushAsync(new Congratulations(this.DataManager, pg_PathwayGroup.Description == DataManager.p_CurrentPathway.Description ? DataManager.p_CurrentPathway.Description + " pathway!" : pg_PathwayGroup.Description + " phase of the " + DataManager.p_CurrentPathway.Description + " pathway!"));
                            this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Create_Generic_Link", new List<Param>()
                                                    {
                                                        new Param("Object_Id", "int", pg_PathwayGroup.Pathway_Group_Id), new Param("Object_Generic_Configuration_Table_Id", "int", 32), new Param("Generic_Configuration_Key_Id", "int", 458), new Param("Link_Id", "int", DataManager.MultiUser.MultiUserId), new Param("Link_Generic_Configuration_Table_Id", "int", 2), new Param("Amend_Id", "int", DataManager.MultiUser.MultiUserId), new Param("Id")                                
                                                    },
                                                    ar => {
                                                        // The callback adds a local GenericLink only if the
                                                        // server returns a row. That lets the guard above
                                                        // match on the next call without reloading; if no
                                                        // row comes back, the group can be congratulated
                                                        // again.
                                                        var list = DataManager.DataAccess.GetList<IdObj>(ar);
                                                        if (list != null && list.Count > 0)
                                                        {
                                                            DataManager.l_CompletePathwayGroups.Add(new GenericLink {
                                                                Id = list[0].Id,
                                                                Object_Id = pg_PathwayGroup.Pathway_Group_Id, 
                                                                Object_Generic_Configuration_Table_Id = 32,
                                                                Generic_Configuration_Key_Id = 458, 
                                                                Link_Id = DataManager.MultiUser.MultiUserId, 
                                                                Link_Generic_Configuration_Table_Id = 2,
                                                                Amend_Id = DataManager.MultiUser.MultiUserId
                                                            });
                                                        }
                                                    });
                            
                            
                        }
                        else
                        {
                            // Reached only when the parent is a PathwayCarousel and MultiUser is
                            // set; otherwise no page is shown.
                            if (p_ParentPage is PathwayCarousel && DataManager.MultiUser != null)
                            {
                                var pc = (PathwayCarousel)p_ParentPage;
                                // Pushes on the main thread. The message uses the carousel's
                                // current folder, e.g. "Finance area!".
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Application.Current.MainPage.Navigation.PushAsync(new Congratulations(this.DataManager, pc.pf_CurrentFolder.Description + " area!" ));
                                });    
                                
                            }                                                    
                        }
                    }
                }    
            }
        }
        

        /// <summary>
        /// b_FromCategory takes precedence over Category. With neither set, every non-category
        /// pathway item is listed.
        /// </summary>
        private void DrawBookshelf(bool Category=false, bool b_FromCategory = false)
        {
            // The list is emptied and hidden so the rebuilt rows fade in together at the end.
            this.sl_List.Children.Clear();
            this.sl_List.Opacity = 0.0;
            // Direct cast: p_ParentPage must be a PathwayCarousel or this throws. pc is read only
            // when i_PathwayCategoryId is positive.
            var pc = (PathwayCarousel)p_ParentPage;
            List<PathwayItem> li_PathwayItems = new List<PathwayItem>();

            if (b_FromCategory)
            {
                // Copies l_ResourceItems so later changes to that list do not affect this
                // rendering.
                li_PathwayItems = l_ResourceItems.ToList();
            }
            else if (Category)
            {    
                // A positive i_PathwayCategoryId narrows to items whose Description equals the
                // current folder's description.
                if(i_PathwayCategoryId > 0)    
                {
                    li_PathwayItems = DataManager.l_PathwayItems.Where(pi=>pi.Action == "Resource Category" && pi.Description == pc.pf_CurrentFolder.Description).ToList();
                }
                else
                {
                    li_PathwayItems = DataManager.l_PathwayItems.Where(pi=>pi.Action == "Resource Category").ToList();    
                }

                
            }
            else
            {
                // Same folder narrowing as the category branch, but for everything except category
                // items.
                if(i_PathwayCategoryId > 0) 
                {
                    li_PathwayItems = DataManager.l_PathwayItems.Where(pi=>pi.Action != "Resource Category" && pi.Description == pc.pf_CurrentFolder.Description).ToList();
                }
                else 
                {
                     li_PathwayItems = DataManager.l_PathwayItems.Where(pi=>pi.Action != "Resource Category").ToList();
                }
           
            }

            foreach (var pi in li_PathwayItems)
            {
                // ClassId carries Action_Data as text. It is later compared against viewed
                // resource ids and parsed as the resource id in OpenResourceItem.
                var g = new Grid
                {
                    ClassId = pi.Action_Data.ToString(),
                    HeightRequest=60,
                    Padding = 0,
                    ColumnSpacing = 5,
                    RowSpacing = 0,                    
                    BackgroundColor = DataManager.Options.AlternatingRowBackground2
                };                 
                
           
                // Three columns: 60 for the icon, the rest for the label, 60 for the status image.
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Absolute) });
                // The 59 + 1 rows fill the 60 height request.
                g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(59, GridUnitType.Absolute) });
                g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Absolute) });
                string IconAddress = "";
                // Without a matching icon the address stays empty and the icon column shrinks to
                // 10.
                var item1 = DataManager.l_PathwayIcons.FirstOrDefault(p => p.Pathway_Icon_Id == pi.Pathway_Icon_Id);
                if (item1 != null)
                {
                    IconAddress = item1.CDN_Address;
                }
                else
                {
                    g.ColumnDefinitions[0].Width=new GridLength(10);
                }
                
                if (Device.OS == TargetPlatform.Windows)
                {
                    // Added without a position, so it sits in column 0, row 0.
                    g.Children.Add(new Image { WidthRequest=100, HeightRequest=10.2, Source = IconAddress });
                }
                else
                {
                   // Platforms other than Windows use FFImageLoading's CachedImage, downsampled to
                   // 100 in each dimension.
                   g.Children.Add(new FFImageLoading.Forms.CachedImage { WidthRequest=100,DownsampleWidth=100, HeightRequest=10.2, DownsampleHeight=100, Source = IconAddress, Margin=5 });
                }
                
                g.Children.Add(new Label { Text = pi.Description, TextColor = DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = 14 }, 1, 0);
                var grid = new Grid
                {                     
                    Padding = 0,
                    ColumnSpacing = 0,
                    RowSpacing = 0,
                    BackgroundColor = Color.Transparent
                };

                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                var image = new Image { WidthRequest = 30, HeightRequest = 30, Aspect=Aspect.Fill,HorizontalOptions=LayoutOptions.Center, VerticalOptions=LayoutOptions.Center};
                // Any exact match in the viewed list gets a tick, however many times the id is
                // recorded.
                if(!pi.Action.Contains("Category") && this.DataManager.l_ResourceIdsViewed.Any(i=>i.ResourceId.ToString() == g.ClassId))
                {
                    
                    // Marks only the first non-category item whose Action_Data text matches this
                    // row. If several items share that value, the others keep their flag.
                    var item = DataManager.l_PathwayItems.FirstOrDefault(c => c.Action_Data != null && c.Action != null && c.Action != "Resource Category" && c.Action_Data.ToString() == g.ClassId);
                    
                    if (item != null)
                    {                        
                        item.ItemComplete = true;                        
                    }
                    // BespokeCourseStatusIcons swaps the embedded tick for the configured
                    // CourseCompleteIcon.
                    if (!DataManager.Options.BespokeCourseStatusIcons)
                    {
                        image.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.tick2.png");
                    }
                    else
                    {
                        image.Source = DataManager.Options.CourseCompleteIcon;    
                    }
                    
                }
                // Added even when no source was set, so unviewed rows keep an empty 30x30 slot.
                grid.Children.Add(image);
               
                g.Children.Add(grid, 2, 0);
                // The lambda captures this iteration's pi and g, so each row opens its own item.
                g.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(c => OpenResourceItem(pi, g)) });
                this.sl_List.Children.Add(g);
                // Each item adds two children (row plus separator), so the count below is zero
                // only when no items matched.
                this.sl_List.Children.Add(new BoxView { HeightRequest = 0.75, BackgroundColor = DataManager.Options.LightGrey, HorizontalOptions = LayoutOptions.FillAndExpand });

                
            
            }

            if (this.sl_List.Children.Count == 0)
            {
                this.sl_List.Children.Add(new Label { Margin = new Thickness(0, 10, 0, 10), Text = "No resources assigned at present", FontSize = 11, TextColor = DataManager.Options.PathwayTextColour, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center });
            }
            
            // Hides the spinner and fades the list in over 250 ms, then sets Pageloaded.
            this.ai_Loading.IsRunning = false;
            this.ai_Loading.IsVisible = false;
            sl_List.FadeTo(1, 250);
            Pageloaded = true;
        }


        /// <summary>
        /// Handles only the resource and category actions; any other Action leaves the tap without
        /// effect.
        /// </summary>
        void OpenResourceItem(PathwayItem pi, Grid g)
        {
            switch (pi.Action)
            {
                case "Resource":
                case "Resource Non Mandatory":


                    // int.Parse requires ClassId to be integer text and throws FormatException
                    // otherwise.
                    this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "GetResourceById",
                        new List<Param> {                            
                            new Param("ResourceId",int.Parse(g.ClassId))
                        },
                        result =>
                        {
                            
                            List<Resources> li_Resources = this.DataManager.DataAccess.GetList<Resources>(result);

                            // An empty or null result leaves the tap without effect.
                            if (li_Resources != null && li_Resources.Count > 0)
                            {
                                // Stored in a field rather than a local, so it outlives this
                                // callback.
                                r_ClickedResource = li_Resources[0];
                                // Absolute http or https addresses are opened directly. Other file
                                // names become a blob name of the form id_filename, e.g. resource
                                // 12 with "guide.pdf" gives "12_guide.pdf" in container
                                // "resources".
                                if (r_ClickedResource.FileName.ToLower().StartsWith("http://") || r_ClickedResource.FileName.ToLower().StartsWith("https://"))
                                {
                                    this.OpenBookshelfItem(Convert.ToInt32(r_ClickedResource.ResourceId), r_ClickedResource.FileName, r_ClickedResource.Description, true);
                                }
                                else
                                {
                                    this.DataManager.DataAccess.GetData("GetAzureStorageUrl",
                                                                        new List<Param> { 
                                                                            new Param("Session",this.DataManager.SessionId),
                                                                            new Param("ContainerName","resources"),
                                                                            new Param("FileName",Convert.ToInt32(r_ClickedResource.ResourceId).ToString()+"_"+r_ClickedResource.FileName )
                                                                        },
                                                                         GetAzureStorageUrlCompleted);
                                }
                            }
                        }
                    );                    
                    break;
                case "Resource Category":
                    // Categories are fetched once, excluding empty ones. After that, the same
                    // category request runs straight away.
                    if (this.DataManager.l_ResourceCategories.Count == 0)
                    {
                        this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "sp_MultiUsers_ResourceCategory",
                        new List<Param> {new Param("MultiUserId", this.DataManager.MultiUser.MultiUserId), new Param("ExcludeEmptyCategories", 1)},
                        ar =>
                        {
                            this.DataManager.l_ResourceCategories = this.DataManager.DataAccess.GetList<ResourceCategories>(ar);
                            // On a parse failure TryParse sets i_ActionData to 0, so a non-numeric
                            // Action_Data requests category 0.
                            int.TryParse(pi.Action_Data, out i_ActionData);
                            this.DataManager.DataAccess.GetData("GetResourcesByCategory",
                                                                new List<Param> {
                                                                    new Param("Session",this.DataManager.SessionId), 
                                                                    new Param("CategoryId",i_ActionData)
                                                                },
                                                                 GetResourcesByCategoryCompleted);
                        });
                    }
                    else
                    {
                       // Same request as the callback above, used once categories are already
                       // cached.
                       int.TryParse(pi.Action_Data, out i_ActionData);
                       this.DataManager.DataAccess.GetData("GetResourcesByCategory",
                                                                new List<Param> {
                                                                    new Param("Session",this.DataManager.SessionId), 
                                                                    new Param("CategoryId",i_ActionData)
                                                                },
                                                                 GetResourcesByCategoryCompleted);  
                    }
                    break;

            }
        }
    }
}
