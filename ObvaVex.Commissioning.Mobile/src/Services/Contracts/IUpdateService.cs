/*
 * Updates a MobileWorkspace from file bytes, reporting progress through a LoadingOperation and
 * calling onFinish with a string.
 */
using ObvaVex.Commissioning;
using ObvaVex.Commissioning.BusinessModels;
using System;
using ObvaVex.Components.Services;

namespace ObvaVex.Commissioning.Mobile.Services.Contracts
{
    public interface IUpdateService
    {
        void Update(MobileWorkspace mobileWorkspace, Action<string> onFinish,
            byte[] file, LoadingOperation operation);
    }
}
