/*
 * Enum of three contract kinds; their underlying values run 0, 1, 2 in declared order.
 */
namespace DorveNo.DataTransferObjects.DTO {
    public enum ContractType {
        Member,
        Business,
        NonMember
    }
}
