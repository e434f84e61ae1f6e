/*
 * Assigns fixed int codes 0 to 21 to the kinds of value a binary encoding can tag, from Null and
 * List through integer, string, date and floating types.
 */
using System;

namespace BranoMex.DataAbstract {
  internal enum BinValueType : int {
    Null = 0,
    List = 1,
    Int8 = 2,
    Int16 = 3,
    Int32 = 4,
    Extended = 5,
    String = 6,
    Ident = 7,
    False = 8,
    True = 9,
    Binary = 10,
    Set = 11,
    LongString = 12,
    Nil = 13,
    Collection = 14,
    Single = 15,
    Currency = 16,
    Date = 17,
    WideString = 18,
    Int64 = 19,
    UTF8String = 20,
    Double = 21,
  }
}
