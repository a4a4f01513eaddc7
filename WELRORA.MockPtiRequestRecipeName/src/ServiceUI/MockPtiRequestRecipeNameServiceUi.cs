using System.Collections.Generic;

namespace WELRORA.MockPtiRequestRecipeName.ServiceUI
{
    /// <summary>
    /// Answers like a host that names the recipe after the carrier: the searched carrier id is the
    /// one method name; an empty search finds none. Messages pass unchanged.
    /// </summary>
    public class MockPtiRequestRecipeNameServiceUi : IMockPtiRequestRecipeNameServiceUi
    {
        public List<string> GetMethodNamesFromCarrierId(string testerId, string searchString)
        {
            return string.IsNullOrEmpty(searchString) ? new List<string>() : new List<string> { searchString };
        }

        public string ConvertErrorMessage(string msg)
        {
            return msg;
        }
    }
}
