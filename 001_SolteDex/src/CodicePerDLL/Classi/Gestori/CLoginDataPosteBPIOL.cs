/*
 * Adds an Azienda value to the user and password kept by CLoginData. The setter trims it, while
 * the constructor stores it unchanged.
 */
using SolteDex.Classi;
using System;

namespace CodicePerDLL.Classi.Gestori
{
    public class CLoginDataPosteBPIOL : CLoginData
    {
        string _azienda = "";
        public CLoginDataPosteBPIOL(string pUser, string pPassword, string pAzienda) : base(pUser, pPassword)
        {
            _azienda = pAzienda;
        }

        public string Azienda { get => _azienda; set => _azienda = value.Trim(); }
    }
}
