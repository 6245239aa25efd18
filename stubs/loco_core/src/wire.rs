//! The big-endian encoding shared with the bindings: i32 tags from 1, i32-length-prefixed UTF-8
//! strings, optionals as a 0/1 byte then the value, sequences as an i32 count then the items.

/// Appends encoded values to a byte vector.
#[derive(Default)]
pub struct Writer(pub Vec<u8>);

/// Reads encoded values from a byte slice; every read fails cleanly at the end of the input.
pub struct Reader<'a> {
    bytes: &'a [u8],
    pos: usize,
}

impl<'a> Reader<'a> {
    pub fn new(bytes: &'a [u8]) -> Self {
        Reader { bytes, pos: 0 }
    }

    fn take(&mut self, n: usize) -> Result<&'a [u8], String> {
        let end = self.pos.checked_add(n).filter(|&e| e <= self.bytes.len());
        let end = end.ok_or_else(|| {
            format!(
                "{} bytes wanted at offset {}, {} left",
                n,
                self.pos,
                self.bytes.len() - self.pos
            )
        })?;
        let slice = &self.bytes[self.pos..end];
        self.pos = end;
        Ok(slice)
    }

    fn array<const N: usize>(&mut self) -> Result<[u8; N], String> {
        Ok(self.take(N)?.try_into().expect("length checked"))
    }

    pub fn u8(&mut self) -> Result<u8, String> {
        Ok(self.array::<1>()?[0])
    }

    pub fn i32(&mut self) -> Result<i32, String> {
        Ok(i32::from_be_bytes(self.array()?))
    }

    /// The count or length prefix of a sequence or string.
    pub fn length(&mut self) -> Result<usize, String> {
        let n = self.i32()?;
        usize::try_from(n).map_err(|_| format!("negative length {n}"))
    }

    /// Fails unless every byte was read.
    pub fn finish(&self) -> Result<(), String> {
        match self.bytes.len() - self.pos {
            0 => Ok(()),
            left => Err(format!("{left} bytes left over")),
        }
    }
}

/// A value with a wire form.
pub trait Encode {
    fn write(&self, w: &mut Writer);
}

/// A value that is also read from its wire form: `read` is the inverse of `write`.
pub trait Decode: Encode + Sized {
    fn read(r: &mut Reader) -> Result<Self, String>;
}

/// Encodes one value into a fresh byte vector.
pub fn encode<T: Encode>(value: &T) -> Vec<u8> {
    let mut w = Writer::default();
    value.write(&mut w);
    w.0
}

/// Decodes one value that must fill `bytes` exactly.
pub fn decode<T: Decode>(bytes: &[u8]) -> Result<T, String> {
    let mut r = Reader::new(bytes);
    let value = T::read(&mut r)?;
    r.finish()?;
    Ok(value)
}

macro_rules! number {
    ($($t:ty),*) => {$(
        impl Encode for $t {
            fn write(&self, w: &mut Writer) {
                w.0.extend_from_slice(&self.to_be_bytes());
            }
        }

        impl Decode for $t {
            fn read(r: &mut Reader) -> Result<Self, String> {
                Ok(<$t>::from_be_bytes(r.array()?))
            }
        }
    )*};
}
number!(u8, u32, i32, u64);

impl Encode for bool {
    fn write(&self, w: &mut Writer) {
        w.0.push(*self as u8);
    }
}

impl Decode for bool {
    fn read(r: &mut Reader) -> Result<Self, String> {
        match r.u8()? {
            0 => Ok(false),
            1 => Ok(true),
            b => Err(format!("bad bool byte {b}")),
        }
    }
}

impl Encode for String {
    fn write(&self, w: &mut Writer) {
        (self.len() as i32).write(w);
        w.0.extend_from_slice(self.as_bytes());
    }
}

impl Decode for String {
    fn read(r: &mut Reader) -> Result<Self, String> {
        let n = r.length()?;
        String::from_utf8(r.take(n)?.to_vec()).map_err(|_| "string is not UTF-8".to_string())
    }
}

impl<T: Encode> Encode for Option<T> {
    fn write(&self, w: &mut Writer) {
        match self {
            None => w.0.push(0),
            Some(v) => {
                w.0.push(1);
                v.write(w);
            }
        }
    }
}

impl<T: Decode> Decode for Option<T> {
    fn read(r: &mut Reader) -> Result<Self, String> {
        match r.u8()? {
            0 => Ok(None),
            1 => Ok(Some(T::read(r)?)),
            b => Err(format!("bad optional flag {b}")),
        }
    }
}

impl<T: Encode> Encode for Vec<T> {
    fn write(&self, w: &mut Writer) {
        (self.len() as i32).write(w);
        for item in self {
            item.write(w);
        }
    }
}

impl<T: Decode> Decode for Vec<T> {
    fn read(r: &mut Reader) -> Result<Self, String> {
        let n = r.length()?;
        let mut items = Vec::with_capacity(n.min(1024));
        for _ in 0..n {
            items.push(T::read(r)?);
        }
        Ok(items)
    }
}
