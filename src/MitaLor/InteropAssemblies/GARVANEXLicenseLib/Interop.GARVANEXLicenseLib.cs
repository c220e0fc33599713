/*
 * Declares the license currency kinds used when creating a network license service: undefined,
 * product and credit, plus begin and end markers sharing the values of product and credit.
 */
namespace MitaLor.InteropAssemblies.GARVANEXLicenseLib {
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    
    
    [TypeIdentifierAttribute("DA1E5B9D-041C-4D67-AF98-AF505062F46C", "MitaLor.InteropAssemblies.GARVANEXLicenseLib.GARVANEXLicCurrency")]
    public enum GARVANEXLicCurrency {
        
        GARVANEXLicCurrencyUndefined = 0,
        
        GARVANEXLicCurrencyProduct = 1,
        
        GARVANEXLicCurrencyCredit = 2,
        
        GARVANEXLicCurrencyEnumBegin = 1,
        
        GARVANEXLicCurrencyEnumEnd = 2,
    }
}
