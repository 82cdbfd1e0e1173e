<%@ Page Language="C#" Inherits="CreateUser" %>
<!DOCTYPE html>
<html>
<head><title>Create an account</title></head>
<body>
    <form id="form1" runat="server">
        <asp:CreateUserWizard ID="CreateUserWizard1" runat="server" />
    </form>
</body>
</html>
