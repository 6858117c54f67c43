using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// A user's assignment to an authorisation (or authorisation group) on a pathway, with who
    /// designated, authorised and processed it.
    /// </summary>
    public class AuthorisationsAssign_View
    {
        #region Assignment

        /// <summary>Id.</summary>
        public int Id { get; set; }

        /// <summary>Authorisation assign id.</summary>
        public int AuthorisationAssignId { get; set; }

        /// <summary>Authorisation id.</summary>
        public int? AuthorisationId { get; set; }

        /// <summary>Authorisation group id.</summary>
        public int? AuthorisationGroupId { get; set; }

        /// <summary>The group above the authorisation group, if nested.</summary>
        public int? ParentGroupId { get; set; }

        /// <summary>Authorisation group id, as the pathway tables name it.</summary>
        public int Authorisation_Group_Id { get; set; }

        /// <summary>Pathway group id.</summary>
        public int Pathway_Group_Id { get; set; }

        /// <summary>Pathway item id.</summary>
        public int Pathway_Item_Id { get; set; }

        /// <summary>Pathway authorisations id.</summary>
        public int? Pathway_Authorisations_Id { get; set; }

        /// <summary>Pathway categories id.</summary>
        public int? Pathway_Categories_Id { get; set; }

        /// <summary>Order of the assignment in its group.</summary>
        public int? Ordinal { get; set; }

        /// <summary>Display order of the authorisation.</summary>
        public int? AuthDisplayOrder { get; set; }

        /// <summary>Status.</summary>
        public string Status { get; set; }

        /// <summary>Name of the authorisation.</summary>
        public string Name { get; set; }

        /// <summary>2 or 3 when the employee may comment.</summary>
        public int? AllowComments { get; set; }

        /// <summary>The employee's comments.</summary>
        public string EmployeeComments { get; set; }

        /// <summary>1 when the authorisation does not apply.</summary>
        public int? NA { get; set; }

        /// <summary>Uploaded evidence document.</summary>
        public int? Doc_Upload_Id { get; set; }

        #endregion

        #region User

        /// <summary>The assigned user.</summary>
        public int MultiUserId { get; set; }

        /// <summary>The assigned user, as the pathway tables name it.</summary>
        public int User_Id { get; set; }

        /// <summary>First name.</summary>
        public string Firstname { get; set; }

        /// <summary>First name, as the pathway tables name it.</summary>
        public string Forename { get; set; }

        /// <summary>Surname.</summary>
        public string Surname { get; set; }

        #endregion

        #region Sign-off

        /// <summary>When the user signed themselves off.</summary>
        public DateTime? SelfAuthDate { get; set; }

        /// <summary>When the authoriser signed the user off.</summary>
        public DateTime? AuthorisedDate { get; set; }

        /// <summary>True when an authoriser is designated.</summary>
        public bool Designated { get; set; }

        /// <summary>When the assignment became pending.</summary>
        public DateTime Pending { get; set; }

        /// <summary>Name of the authorisation pending with the user.</summary>
        public string Pending_Name { get; set; }

        /// <summary>Who processed the assignment.</summary>
        public string Processed_By { get; set; }

        /// <summary>Created.</summary>
        public DateTime? Created { get; set; }

        /// <summary>The user who created the assignment.</summary>
        public int? Created_User_Id { get; set; }

        #endregion

        #region Group authoriser

        /// <summary>Who authorised the group.</summary>
        public string Group_Authorised_By { get; set; }

        /// <summary>Who designated the group's authoriser.</summary>
        public string Group_Designated_By { get; set; }

        /// <summary>Full name of the group's authoriser.</summary>
        public string Group_Full_Name { get; set; }

        /// <summary>Email of the group's authoriser.</summary>
        public string Group_Email { get; set; }

        /// <summary>Mobile of the group's authoriser.</summary>
        public string Group_Mobile { get; set; }

        #endregion

        #region View

        /// <summary>
        /// Draws an assignment as a list row: the user's name and status, and the pending
        /// authorisation when there is one.
        /// </summary>
        public static implicit operator View(AuthorisationsAssign_View assign)
        {
            StackLayout sl_Row = new StackLayout { Spacing = 0, Padding = new Thickness(5, 2) };
            sl_Row.Children.Add(new Label
            {
                Text = ((assign.Forename ?? assign.Firstname) + " " + assign.Surname).Trim() + (string.IsNullOrEmpty(assign.Status) ? "" : " - " + assign.Status),
                FontSize = 13
            });
            if (!string.IsNullOrEmpty(assign.Pending_Name))
            {
                sl_Row.Children.Add(new Label { Text = "Pending: " + assign.Pending_Name, FontSize = 11 });
            }
            return sl_Row;
        }

        #endregion
    }
}
