/*
 * Abstract base that marks field-type attributes on properties. It adds nothing to AttributeEx's
 * validation.
 */
using System;

using Common.Entità.Attributi;
using Common.Istat;
using Common.Validatori;

namespace Common.Entità.Attributi.TipiCampi
{
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class TipoCampoAttribute : AttributeEx
    {

    }
}
