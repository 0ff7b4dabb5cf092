/*
 * Three connection states for a Zebra Bluetooth link: opened, closing and closed.
 */
namespace IntermecPrintingApp;

enum ZebraBluetoothConnectionStatus
{
    Opened,
    Closing,
    Closed
}
