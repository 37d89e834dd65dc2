/*
 * Describes one insurance offer: names, an integer price, a promo percentage, display sentences, a
 * web link and free text. InsuranceReturn lists these in TopInsurance.
 */
namespace DorveNo.DataTransferObjects.DTO.Travel
{
    public class Insurance
    {
        public string Name { get; set; }
        public string NamePricing { get; set; }
        public int Pricing { get; set; }
        public string PricingSentence { get; set; }
        public int PromoInsurancePercentage { get; set; }
        public string PromoSentence { get; set; }
        public string WebLink { get; set; }
        public string FreeText { get; set; }
    }
}
