/*
 * Holds a transaction's amount and a description that defaults to a failure message.
 */
using UnityEngine;


public class TransactionInfo
{
    public int amount = 0;
    public string description = "Purchase failed";
}
