/*
 * Provides small generic holders of two, three or four values in public, writable fields. The copy
 * constructors copy each field, so reference-type members stay shared with the source. MyTupleList
 * wraps a private list of pairs and exposes only Add.
 */
using System.Collections.Generic;

namespace BelriTia {
   //===============
   public class MyTupleList<T1, T2> {
      List<MyTuple<T1, T2>> m_list = new List<MyTuple<T1, T2>>();

      public void Add(T1 t1, T2 t2) {
         m_list.Add(new MyTuple<T1, T2>(t1, t2));
      }
   }
   public class MyTuple<T1, T2> {
      public T1 arg1;
      public T2 arg2;

      /// <summary>
      /// Every field starts at its type's default, null for references and 0 for numbers.
      /// </summary>
      public MyTuple() {
         arg1 = default(T1);
         arg2 = default(T2);
      }
      public MyTuple(T1 a1, T2 a2) {
         arg1 = a1;
         arg2 = a2;
      }
      public MyTuple(MyTuple<T1, T2> t) {
         arg1 = t.arg1;
         arg2 = t.arg2;
      }
   }

   public class MyTuple<T1, T2, T3> {
      public T1 arg1;
      public T2 arg2;
      public T3 arg3;

      public MyTuple() {
         arg1 = default(T1);
         arg2 = default(T2);
         arg3 = default(T3);
      }
      public MyTuple(T1 a1, T2 a2, T3 a3) {
         arg1 = a1;
         arg2 = a2;
         arg3 = a3;
      }
      public MyTuple(MyTuple<T1, T2, T3> t) {
         arg1 = t.arg1;
         arg2 = t.arg2;
         arg3 = t.arg3;
      }
   }

   public class MyTuple<T1, T2, T3, T4> {
      public T1 arg1;
      public T2 arg2;
      public T3 arg3;
      public T4 arg4;

      public MyTuple() {
         arg1 = default(T1);
         arg2 = default(T2);
         arg3 = default(T3);
         arg4 = default(T4);
      }
      public MyTuple(T1 a1, T2 a2, T3 a3, T4 a4) {
         arg1 = a1;
         arg2 = a2;
         arg3 = a3;
         arg4 = a4;
      }
      public MyTuple(MyTuple<T1, T2, T3, T4> t) {
         arg1 = t.arg1;
         arg2 = t.arg2;
         arg3 = t.arg3;
         arg4 = t.arg4;
      }
   }
}
