/*
 * Reads licence data from the hardware protection key through the inherited GetValue and turns it
 * into a program type, a method list and, for KTSP keys, a device serial number. IsValidate must
 * be called first, since it is what sets IsKTSP and SerialNumberKTSP, while the other two methods
 * read one-character flags at fixed addresses.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SOLBELIA;

public class ControlKeySolbeLia : PelvizaBaseControls.ControlKey
{
    const string validate_string = "LF";

    const uint adrr_type_solbelia = 1;

    /// <summary>
    /// Each method address holds a one-character flag, where "1" means enabled.
    /// </summary>
    const uint adrr_method_pdu = 2;
    const uint adrr_method_aep = 3;
    const uint adrr_method_research_aep = 4;
    const uint adrr_method_research_lf_pemin = 5;
    const uint adrr_method_research_avak = 6;

    /// <summary>
    /// Read as eight hexadecimal characters.
    /// </summary>
    const uint adrr_serial_number_parnas_ktsp = 0;
   
    public string SerialNumberKTSP { get; private set; } = "";
    public bool IsKTSP { get; private set; }

    /// <summary>
    /// Returns false when the key is not initialized. A program type containing "LF" passes without
    /// touching KTSP data. Otherwise the key counts as KTSP when its serial parses as hex, stored
    /// in decimal, e.g. "000004D2" gives "1234", and a parse failure rejects the key.
    /// </summary>
    public bool IsValidate()
    {
        if(!IsInit) return false;

        if (GetTypeProgramm().Contains(validate_string)) return true;

        try
        {

            SerialNumberKTSP = Convert.ToInt32(GetValue(adrr_serial_number_parnas_ktsp, 8), 16).ToString();
            IsKTSP = true;
            return true;

        }
        catch
        {
            return false;
        }

    }

    /// <summary>
    /// Only the exact value "1" selects SolbeLia. Anything else selects the measurement system.
    /// </summary>
    public TypeSolbeLia GetTypeSolbeLia()
    {
        if (GetValue(adrr_type_solbelia, 1) == "1")
        {
            return TypeSolbeLia.SolbeLia;
        }
        else
        {
            return TypeSolbeLia.SolbeLia_IS;
        }
    }
    /// <summary>
    /// Adds one method per flag equal to "1", in the order below; any other value omits it, so the
    /// list can be empty.
    /// </summary>
    public List<TypeMethodLF> GetMethods()
    {
        List<TypeMethodLF> method = new List<TypeMethodLF>();

        if (GetValue(adrr_method_pdu, 1) == "1")
        {
            method.Add(TypeMethodLF.PDU_Find);

        }
        if (GetValue(adrr_method_aep, 1) == "1")
        {
            method.Add(TypeMethodLF.AEP_Find);
        }
        if (GetValue(adrr_method_research_aep, 1) == "1")
        {
            method.Add(TypeMethodLF.AEP_Research);
        }
        if (GetValue(adrr_method_research_lf_pemin, 1) == "1")
        {
            method.Add(TypeMethodLF.LF_Pemin);
        }

        if (GetValue(adrr_method_research_avak, 1) == "1")
        {
            method.Add(TypeMethodLF.AVAK);

        }

        return method;
    }


}
