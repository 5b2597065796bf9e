/*
 * Reports whether the user has a read-protection record for an object. Callers can register ISN
 * batches per table with RegisterIsns. The first GetReadProtFlag call for a registered table then
 * runs one search for the whole batch and caches the results in Preloaded. Tables that were never
 * registered fall back to loading one record by ISN, user and table.
 */
using System.Collections.Generic;
using System.Linq;
using Briraria.Delo.Common;
using Briraria.Delo96.Api.Entities;

namespace Briraria.Delo.DeloWebSrch
{
    /// <summary>
    /// Класс обеспечивает работу с ограничительными метками (Регистрационная запись / Нумерации /Приложения /Файлы / ...)
    /// </summary>
    public class ReadProtHelper
    {
        #region fields
        /// <summary>
        /// One registered batch. Isns keeps the caller's sequence and is enumerated only when the
        /// batch is loaded. Filled marks that the batch has been loaded.
        /// </summary>
        private class Want
        {
            internal string TableId { get; set; }
            internal IEnumerable<long> Isns { get; set; }
            internal bool Filled { get; set; }
        }

        /// <summary>
        /// Records fetched for every loaded batch across all tables. This list is appended to and
        /// never cleared.
        /// </summary>
        private List<READ_PROT_Entity> Preloaded = new List<READ_PROT_Entity>();
        private List<Want> Wanted = new List<Want>();
        #endregion

        #region ctor
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ReadProtHelper"/>.
        /// </summary>
        /// <param name="user">Пользователь, которому нужны ограничительные метки</param>
        public ReadProtHelper(USER_CL_Entity user)
        {
            this.User = user;
        }
        #endregion

        #region props
        /// <summary>
        /// Пользователь, которому нужны ограничительные метки
        /// </summary>
        public USER_CL_Entity User { get; private set; }
        #endregion

        #region public methods
        /// <summary>
        /// Возвращает данные об ограничительной метке.
        /// </summary>
        /// <param name="isn">ISN объекта с ограничительной меткой</param>
        /// <param name="tableId">Таблица объекта (Управление доступом, таблица 154 СНГД)</param>
        /// <returns>Данные об ограничительной метке</returns>
        /// <exception cref="DeloException" />
        public int GetReadProtFlag(long? isn, string tableId)
        {
            if (!isn.HasValue)
            {
                // A missing ISN yields 0 without any query.
                return 0;
            }

            READ_PROT_Entity rp;
            if (Preload(tableId, isn.Value))
            {
                // For a loaded table this answers from the cache only, so an ISN outside the
                // registered batch yields 0.
                rp = Preloaded.FirstOrDefault(rp => rp.TABLE_ID == tableId && rp.REF_ISN == isn);
            }
            else
            {
                rp = EntityHelper.Load<READ_PROT_Entity>(new READ_PROT_Ref(isn.Value, User.ISN_LCLASSIF, tableId));
            }
            // Only the existence of a record matters; its fields are not read.
            if (rp != null)
                return 1;
            else
                return 0;
        }
        #endregion

        #region private methods

        private bool Preload(string tableID, long isn)
        {
            // Only the first registration for a table is found, so later batches with the same
            // tableId are not used.
            Want want = Wanted.FirstOrDefault(w => w.TableId == tableID);
            if (want == null)
            {
                return false;
            }
            if (want.Filled)
            {
                return true;
            }

            var q = new Query<READ_PROT_Entity>(LoadMode.ManagedObject);
            q.SA.LoadOptions = LoadOptions.Reload;
            // Distinct ISNs are joined with "|", so {5, 7, 5} becomes "5|7" and one search covers
            // the batch.
            q.SetCriterion(rp => rp.REF_ISN, string.Join("|", want.Isns.Distinct()));
            q.SetCriterion(rp => rp.USER_ISN, User.ISN_LCLASSIF);
            q.SetCriterion(rp => rp.TABLE_ID, tableID);
            Preloaded.AddRange(EntityHelper.Search<READ_PROT_Entity>(q));
            // Filled is set only after the search returns, so a search that throws leaves the
            // batch to be tried again.
            want.Filled = true;
            return true;
        }

        public void RegisterIsns(string tableId, IEnumerable<long> isns)
        {
            Wanted.Add(new Want() { TableId = tableId, Isns = isns });
        }
        #endregion
    }
}
