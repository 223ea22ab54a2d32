/*
 * Declares an empty view model whose only member is a parameterless constructor; it holds no
 * state.
 */
using Lantavia.Core.Models.DataBase;
using Lantavia.Core.Enums;
using Lantavia.Core.Interfaces.Services;
using Lantavia.UI.Helper;
using Microsoft.Extensions.DependencyInjection;

namespace Lantavia.UI.ViewModels.Accounts
{
    public class FloatingTafsilManagementViewModel
    {
        public FloatingTafsilManagementViewModel()
        { }


    }
}
