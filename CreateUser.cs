/*
 * ASP.NET page with a user-creation wizard, where each newly created account is added to the
 * "Public" role through the configured role provider.
 */
using System;

public class CreateUser : System.Web.UI.Page, System.Web.SessionState.IRequiresSessionState {
    protected System.Web.UI.WebControls.CreateUserWizard CreateUserWizard1;
    protected System.Web.UI.HtmlControls.HtmlForm form1;
    protected System.Web.Profile.DefaultProfile Profile {
        get {
            return ((System.Web.Profile.DefaultProfile)(this.Context.Profile));
        }
    }
    protected System.Web.HttpApplication ApplicationInstance {
        get {
            return this.Context.ApplicationInstance;
        }
    }
    protected void Page_Load(object sender, System.EventArgs e) {
        // Page_Load runs on postbacks too, so the handler is wired before the wizard raises
        // CreatedUser.
        this.CreateUserWizard1.CreatedUser += new System.EventHandler(this.CreateUserWizard1_CreatedUser);
    }
    private void CreateUserWizard1_CreatedUser(object sender, System.EventArgs e) {
        // UserName still holds the name just entered, so it identifies the new account.
        System.Web.Security.Roles.Provider.AddUsersToRoles(new string[] { this.CreateUserWizard1.UserName }, new string[] { "Public" });
    }
}
