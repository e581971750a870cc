/*
 * Declares a disposable store that looks up user configurations by user id and config id, and
 * saves a list of them.
 */
namespace SELRODEX.Kaluza.Database.Repositories.UserConfigs {
    using SELRODEX.Kaluza.Entities.UserConfigs;
    using System;
    using System.Collections.Generic;

    public interface IUserConfigRepository : IDisposable
    {
        IReadOnlyList<UserConfiguration> GetUserConfigurations(string userId, string configId);
        void SaveUserConfigurations(IReadOnlyList<UserConfiguration> userConfigList);
    }
}
