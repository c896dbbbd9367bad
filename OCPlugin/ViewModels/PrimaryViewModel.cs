/*
 * On construction, tries a login with the stored endpoint and then publishes AuthChanged without
 * checking the result, so subscribers reload or clear their data either way.
 */
using OCCommon;
using OCCommon.Extensions;
using TaskExtensions = OCCommon.Extensions.TaskExtensions;
using OCCommon.Services.WebServer.Types.Responses;
using OCPlugin.Events;
using Prism.Commands;
using System;
using System.Threading.Tasks;

namespace OCPlugin.ViewModels
{
    internal class PrimaryViewModel : BaseViewModel
    {
        public PrimaryViewModel()
        {
            TaskExtensions.RunAsync(Init());
        }

        private async Task Init()
        {
            await Types.Utils.TryLogin(InfoStore, OCApi);

            Aggregator.GetEvent<AuthChanged>().Publish();
        }
    }
}
