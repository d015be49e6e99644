using System.Collections.Generic;
using DalviTec.Models;
using Xamarin.Forms;

namespace DalviTec.Pages
{
    /// <summary>
    /// Approves or denies a request off.
    /// </summary>
    public class ApproveRequestOffPage : ContentPage
    {
        public ApproveRequestOffPage(ManagerRequestOffModel rof, List<ManagerRequestOffModel> listRequestOff)
        {
            Title = "Request Off";
        }
    }
}
