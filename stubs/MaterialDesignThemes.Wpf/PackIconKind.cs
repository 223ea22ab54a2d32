// Stand-in for the MaterialDesignThemes package (not served here): only what Lantavia uses.

namespace MaterialDesignThemes.Wpf;

/// <summary>The icons Lantavia shows.</summary>
public enum PackIconKind
{
    MicrosoftExcel,
    Bank,
    FileExcel,
    PlusCircleOutline,
    CashRegister,
    CheckboxMarkedOutline,
    Warehouse,
    SwapHorizontal,
    CashMultiple,
    NoteAdd,
    CartOutline,
    BasketOutline,
    SafeSquareOutline,
    WarehouseRoutes,
    MoneyBill
}
