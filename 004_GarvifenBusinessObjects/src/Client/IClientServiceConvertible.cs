/*
 * Read-only payment data for one service: id, optional amount, visible and hidden requisite
 * strings, variables, commission overrides, payment id and an editing flag. PayAmount is nullable,
 * so an absent amount stays distinct from 0.
 */
using System.Collections.Generic;

namespace Garvifen.BusinessObjects.Client
{
    public interface IClientServiceConvertible
    {
        int ServiceId { get; }
        decimal? PayAmount { get; }
        string PropsStr { get; }
        string PropsStrHidden { get; }
        bool ProhibitEditingOnMultipleServicesPage { get; }
        IList<Variable> Variables { get; }
        IList<Commission> CommissionsOverride { get; }
        long PayId { get; }
    }
}
