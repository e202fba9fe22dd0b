/*
 * Declares the program's parameter set as typed properties, each tagged with ParameterData that
 * names its stored key and describes it. inMobilusParameters reflects over this interface to
 * register every tagged property in Init. Callers pass it lambdas such as x => x.IsDevelop to look
 * up a key, read a value or write one, and the declared property type decides how a read value is
 * converted. Adding a property with ParameterData is enough to register a new parameter, while a
 * property without the attribute is skipped.
 */
using inMobilus.Common.Parameter.Attribute;
using elmeTia.Utilities.Parameter;
using elmeTia.Utilities.Utilities;

namespace inMobilus.Common.Parameter.Interface
{
    public interface I_inMobilusParameters
    {
        #region kDocHandel parameters
        /// <summary>
        /// These properties are nullable ints, so when no value is stored GetParameterValue returns
        /// null rather than 0. Callers can therefore tell an unset warehouse effect from a stored
        /// value of 0.
        /// </summary>
        [ParameterData("pa_DocumentStatusOnWarehouseMovement", "Określa jaki skutek magazynowy ustawić na dokumencie MM", null)]
        int? DocumentStatusOnWarehouseMovement { get; set; }
        [ParameterData("pa_DocumentStatusOnSalesDocument", "Określa jaki skutek magazynowy ustawić na dokumentach sprzedaży", null)]
        int? DocumentStatusOnSalesDocument { get; set; }
        [ParameterData("pa_DocumentStatusOnDeliveryNote", "Określa jaki skutek magazynowy ustawić na dokumentach wydania", null)]
        int? DocumentStatusOnDeliveryNote { get; set; }
        [ParameterData("pa_DocumentStatusOnWarehouseReceipt", "Określa jaki skutek magazynowy ustawić na dokumentach przyjęcia", null)]
        int? DocumentStatusOnWarehouseReceipt { get; set; }
        #endregion
        #region kinMobilus parameters>
        /// <summary>
        /// Plain bool properties read as false when nothing is stored, so each flag in this group
        /// stays off until a value is set.
        /// </summary>
        [ParameterData("pa_IsDevelop", "Określa czy program jest uruchomiony w trybie testowym", null)]
        bool IsDevelop { get; set; }
        [ParameterData("pa_LogDiagnostic", "Określa czy logować przebieg wybranych metod", null)]
        bool LogDiagnostic { get; set; }
        [ParameterData("pa_SynchronizeFlags", "Określa czy synchronizować flagi", null)]
        bool SynchronizeFlags { get; set; }
        [ParameterData("pa_SynchronizeSettlementFlags", "Określa czy synchronizować flagi rozrachunków", null)]
        bool SynchronizeSettlementFlags { get; set; }
        [ParameterData("pa_SynchronizeInvoiceFlags", "Określa czy synchronizować flagi faktur sprzedaży", null)]
        bool SynchronizeInvoiceFlags { get; set; }
        [ParameterData("pa_SynchronizeReceiptFlags", "Określa czy synchronizować flagi paragonów", null)]
        bool SynchronizeReceiptFlags { get; set; }
        [ParameterData("pa_SynchronizeCustomerOrderFlags", "Określa czy synchronizować flagi zamówień od klientów", null)]
        bool SynchronizeCustomerOrderFlags { get; set; }
        [ParameterData("pa_SynchronizeWarehouseOutcomeFlags", "Określa czy synchronizować flagi wydań magazynowych", null)]
        bool SynchronizeWarehouseOutcomeFlags { get; set; }
        [ParameterData("pa_SynchronizeWarehouseIncomeFlags", "Określa czy synchronizować flagi przyjęć magazynowych", null)]
        bool SynchronizeWarehouseIncomeFlags { get; set; }
        [ParameterData("pa_SynchronizeCashFlags", "Określa czy synchronizować flagi dokumnetów kasowych", null)]
        bool SynchronizeCashFlags { get; set; }
        [ParameterData("pa_SynchronizeCustomerFlags", "Określa czy synchronizować flagi kontrahentów", null)]
        bool SynchronizeCustomerFlags { get; set; }
        [ParameterData("pa_SynchronizeProductFlags", "Określa czy synchronizować flagi towarów", null)]
        bool SynchronizeProductFlags { get; set; }
        [ParameterData("pa_SynchronizeOfferFlags", "Określa czy synchronizować flagi ofert sprzedaży", null)]
        bool SynchronizeOfferFlags { get; set; }
        [ParameterData("pa_SynchronizeStocktakingFlags", "Określa czy synchronizować flagi inwentaryzacji", null)]
        bool SynchronizeStocktakingFlags { get; set; }
        #endregion

        #region Status\Preparation Dokumentów
        [ParameterData("pa_BakeryCheckDocumentStatusActivityEnable", "Określa czy ma być sprawdzany status dokumenów transferowych dla piekarni", null)]
        bool BakeryCheckDocumentStatusActivityEnable { get; set; }

        /// <summary>
        /// The description gives this interval in minutes. Because the property is a plain int, an
        /// unset timer reads as 0.
        /// </summary>
        [ParameterData("pa_BakeryCheckDocStatusActivityTimerValue", "Określa co ile ma być sprawdzany status dokumentów transferowych dla Piekarni [min]", null)]
        int BakeryCheckDocStatusActivityTimerValue { get; set; }

        [ParameterData("pa_BakeryCheckDocumentPreparationActivityEnable", "Określa czy ma działać automatyczne przypomnienie na wybraną godzinę o wypełnieniu formularzy dla piekarni", null)]
        bool BakeryCheckDocumentPreparationActivityEnable { get; set; }

        [ParameterData("pa_BakeryCheckDocumentPreparationActivityTimerValue", "Określa co ile ma być sprawdzany status przygotowania formularzy dla piekarni [min]", null)]
        int BakeryCheckDocumentPreparationActivityTimerValue { get; set; }
        #endregion

        #region Dane licencji do zastosowań które nie opierają się tylko na wersjach licencji
        /// <summary>
        /// Each of the three plus flags is an independent bool that reads as false when not stored.
        /// Their attribute default of null has no effect, because registration in
        /// inMobilusParameters ignores DefaultValue.
        /// </summary>
        [ParameterData("pa_IsRedPlus", "Określa czy licencja subiekta ma aktywowanego czerwonego plusa", null)]
        bool IsRedPlus { get; set; }
        [ParameterData("pa_IsGreenPlus", "Określa czy licencja subiekta ma aktywowanego zielonego plusa", null)]
        bool IsGreenPlus { get; set; }
        [ParameterData("pa_IsBluePlus", "Określa czy licencja subiekta ma aktywowanego niebieskiego plusa", null)]
        bool IsBluePlus { get; set; }
        #endregion
    }
}
