/*
 * Collects the validation error texts of a business object, and of the other business objects in
 * its unit of work, into the shared static string bledy, which getBledy returns. Each call to the
 * IObiektBiznesowy overload clears that string first, so only the latest collection is kept.
 */
using InsERT.Mox.BusinessObjects;
using InsERT.Mox.ObiektyBiznesowe;
using InsERT.Mox.Validation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Nexo_Import_Towarow_XLS
{
    public static class Rozszerzenia
    {
        public static string bledy;
        
        /// <summary>
        /// The cast to IBusinessObject selects the other overload. The Where filter skips the
        /// object itself so its errors are not listed twice. An exception ends the collection, and
        /// its message is appended to whatever text was already gathered.
        /// </summary>
        internal static void WypiszBledy(this IObiektBiznesowy obiektBiznesowy)
        {
            bledy = "";
            try
            {
                ((IBusinessObject)obiektBiznesowy).WypiszBledy();

                foreach (IBusinessObject bo in ((IGetUnitOfWork)obiektBiznesowy).UnitOfWork.Participants.OfType<IBusinessObject>().Where(bo => bo != obiektBiznesowy))
                    bo.WypiszBledy();
            }
            catch (Exception ex)
            {
                bledy += ex.Message;
            }
        }

        /// <summary>
        /// For each invalid entity, appends the entity-level errors followed by its type name, then
        /// each member error with the entity type and member names, comma-separated. Does not clear
        /// bledy, so it adds to the current text.
        /// </summary>
        internal static void WypiszBledy(this IBusinessObject obiektBiznesowy)
        {
            if (obiektBiznesowy == null)
                return;
            foreach (ITypedDataErrorInfo encjaZBledami in (IEnumerable<ITypedDataErrorInfo>)((IInputValidationState)obiektBiznesowy).InvalidData)
            {
                foreach (IDataError error in encjaZBledami.Errors)
                {
                    bledy += error.ToString();
                    bledy += " na encjach:" + encjaZBledami.GetType().Name;
                }
                foreach (IGrouping<IDataError, string> memberError in encjaZBledami.MemberErrors)
                {
                    
                    bledy += memberError.Key.ToString();
                    bledy += "\nNa polach: ";
                    bledy += string.Join(", ", memberError.Select(b => encjaZBledami.GetType().Name + ": " + b));
                }
            }
        }

        internal static String getBledy()
        {
            return bledy;
        }
    }
}
