/*
 * Serializable pairing of one Bullet with its Emiter list; the copy constructor deep-copies both
 * through their own copy constructors.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ComponentEngine;

[Serializable]
public class BulletSuit
{
    public Bullet bullet;
    public List<Emiter> emiters = new List<Emiter>();

    public BulletSuit()
    {
        bullet = new Bullet();
    }

    public BulletSuit(BulletSuit source)
    {
        for (int i = 0; i < source.emiters.Count; i++)
        {
            Emiter _emiter= new Emiter(source.emiters[i]);
            emiters.Add(_emiter);
        }

        // A null source bullet leaves bullet null, since this constructor does not run the default
        // one.
        if (source.bullet != null)
        {
            bullet = new Bullet(source.bullet);
        }
    }
}
