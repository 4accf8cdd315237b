// Stand-in for the hosting program's exchange module; its server is a second DBEngine folder.
namespace Quaretix.InShop.Designer.Stubs
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Quaretix.InShop.BusinessLayer;
    using Quaretix.InShop.DatabaseLayer;

    public class ExchangeModule
    {
        private readonly DBEngine local;
        private readonly DBEngine server;

        public ExchangeModule(DBEngine local, DBEngine server)
        {
            this.local = local;
            this.server = server;
        }

        // direction: 0 both ways, 1 send, 2 download; all items or only the changed ones.
        public void RunExchangeFromAgend(string syncType, bool all, int direction)
        {
            Type type = DBEngine.GetTableType(syncType);
            if (direction != 2) Send(type, item => all || item.ChangedAndNotSend || item.HasAnyPartialChangesAndNotSend() || item.ISObject.ServerUpdating == DBEngine.DATETIME_NULL_VALUE);
            if (direction != 1) Download(type, all);
        }

        public void UploadSelectedData(string syncType, string[] uids, bool all)
        {
            Send(DBEngine.GetTableType(syncType), item => all || (uids != null && uids.Contains(item.UID)));
        }

        // The server's table is read anew on each use, so it keeps no item of this side.
        private void Send(Type type, Func<ISObjectBase, bool> selected)
        {
            IList serverTable = server.GetTable(type, true);
            foreach (ISObjectBase item in local.GetTable(type, false).Cast<ISObjectBase>().Where(selected).ToList())
            {
                item.ISObject.ServerUpdating = DateTime.Now;
                item.ChangedAndNotSend = false;
                ProductSaveRuleCollection rules = item is Level ? ((Level)item).ProductSaveRules : item is Property ? ((Property)item).ProductSaveRules : null;
                if (rules != null) rules.ForEach(rule => rule.ChangedAndNotSend = false);
                Remove(serverTable, item.UID);
                serverTable.Add(item);
            }
            server.SaveTable(type);
            local.SaveTable(type);
        }

        private void Download(Type type, bool all)
        {
            IList table = local.GetTable(type, false);
            foreach (ISObjectBase serverItem in server.GetTable(type, true))
            {
                ISObjectBase item = table.Cast<ISObjectBase>().FirstOrDefault(i => i.UID == serverItem.UID);
                if (!all && item != null && item.ISObject.ServerUpdating >= serverItem.ISObject.ServerUpdating) continue;
                Remove(table, serverItem.UID);
                serverItem.Engine = local;
                table.Add(serverItem);
            }
            local.SaveTable(type);
        }

        private static void Remove(IList table, string uid)
        {
            foreach (ISObjectBase item in table.Cast<ISObjectBase>().Where(i => i.UID == uid).ToList()) table.Remove(item);
        }
    }
}
