namespace ZalsaTor.Enums;

public enum CallDirection
{
    inbound,
    outbound
}
