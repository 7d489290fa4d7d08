/*
 * SecurityNoteType lists the kinds of security note with explicit integer values 0 to 5, each with
 * a Description attribute that holds its display text.
 */
using System.ComponentModel;

namespace SolleNix.Core.Enums;

public enum SecurityNoteType
{
    [Description("Poznámka")]
    Poznamka = 0,

    [Description("2FA kód")]
    DvoufaktorovyKod = 1,

    [Description("Recovery kódy")]
    RecoveryKody = 2,

    [Description("SSH klíč")]
    SshKlic = 3,

    [Description("API klíč")]
    ApiKlic = 4,

    [Description("Certifikát")]
    Certifikat = 5
}
